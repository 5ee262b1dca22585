/*
 * Steering control that, unless visibleInStart is set, hides its character when started.
 */
using UnityEngine;

public class TentacleSpikerControls : SteeringAIControl
{
    public bool visibleInStart;

    protected override void OnStart()
    {
        base.OnStart();
        if (!visibleInStart)
        {
            base.gameCharacter.SetVisible(false, false);
        }
    }
}
