/*
 * Anvil the player can target. Confirming opens the upgrade menu once, and until then a marker
 * tracks the anvil while the throne room is enabled and a new upgrade is affordable.
 */
using UnityEngine;
using System.Collections;

public class EpicAnvil : EpicTargetableEntity {
    private bool used;

    protected override void OnStart () {
        base.OnStart();
    }

    protected override void Confirmed() {
        StartCoroutine(OpenMenu());
        used = true;
        ((GameUI)UIBase.instance).RemoveMarker();
    }

    /// <summary>
    /// Waiting zero seconds moves the menu opening to a later frame instead of running it inside
    /// Confirmed.
    /// </summary>
    IEnumerator OpenMenu () {
        yield return new WaitForSeconds(0f);
        ((GameUI)UIBase.instance).ShowUpgradeMenu();
    }

    protected override void OnLateUpdate () {
        base.OnLateUpdate();
        if (ThroneRoom.instance.enabled && !used && UpgradeData.instance.CanAffordNewUpgradesWith()) {
            ((GameUI)UIBase.instance).UpdateMarker(transform);
        }
    }

    protected override void OnOnDestroy () {
        base.OnOnDestroy();
    }
}
