/*
 * RAIN action that fires the NPC's tertiary weapon at the "detected" GameObject's position from
 * working memory, succeeding after one Fire call.
 */
using RAIN.Action;
using RAIN.Core;
using UnityEngine;

[RAINAction]
public class TetriaryFire : RAINAction {
    
    private WeaponController weapon;

    public TetriaryFire() {
    }

    public override void Start(AI ai) {
        base.Start(ai);
        
        // The weapon is taken from the NPC component once, when the action starts.
        weapon = ai.Body.GetComponent<NPC>().tertiaryWeapon;
    }

    public override ActionResult Execute(AI ai) {
        try {
            weapon.Fire(ai.WorkingMemory.GetItem<GameObject>("detected").transform.position);
        }
        catch {
            return ActionResult.FAILURE;
        }
        return ActionResult.SUCCESS;
    }
}
