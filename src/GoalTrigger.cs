/*
 * Destroys any object entering this trigger whose name equals target.
 */
using UnityEngine;

public class GoalTrigger : MonoBehaviour
{

    public string target;

    void OnTriggerEnter(Collider collider) {
        if (collider.name == target) {
            Destroy(collider.gameObject);
        }
    }


}
