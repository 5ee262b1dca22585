/*
 * Rewinds this object's animation, then deactivates either this GameObject or its hierarchy root.
 */
using UnityEngine;

public class DisableObject : MonoBehaviour {
    public bool disableRoot;

    public void Disable() {
        animation.Rewind();
        if (disableRoot) {
            transform.root.gameObject.SetActive(false);
        } else {
            transform.gameObject.SetActive(false);
        }
    }

}
