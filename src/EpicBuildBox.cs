/*
 * When confirmed, the box plays its optional build effect and spawns myUpgrade at its spot with
 * upgradeRotation under the throne room. It then hides itself and is destroyed half a second
 * later.
 */
using UnityEngine;

public class EpicBuildBox : EpicTargetableEntity {
    public GameObject buildEffect;
    public Vector3 upgradeRotation;
    public GameObject myUpgrade;
    
    protected override void Confirmed() {
        if (buildEffect != null) {
            Instantiate(buildEffect, transform.position, transform.rotation);
        }
        GameObject go = (GameObject)Instantiate(myUpgrade, transform.position, Quaternion.Euler(upgradeRotation));
        go.transform.parent = ThroneRoom.instance.transform;
        gameObject.SetActive(false);
        Destroy(gameObject, 0.5f);
    }
}
