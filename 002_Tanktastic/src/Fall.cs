/*
 * RAIN action that zeroes the body's helicopter engine power once at start, then calls Move with
 * fixed arguments every tick.
 */
using RAIN.Action;
using RAIN.Core;
using UnityEngine;

[RAINAction]
public class Fall : RAINAction {
    
    private HelicopterController helicopter;

    public Fall() {
    }

    public override void Start(AI ai) {
        base.Start(ai);
        
        helicopter = ai.Body.GetComponent<HelicopterController>();

        helicopter.EnginePower = 0;
    }

    public override ActionResult Execute(AI ai) {
        helicopter.Move(1, -1, 1, 0);
        // Always RUNNING, so this action never ends by itself.
        return ActionResult.RUNNING;
    }
}
