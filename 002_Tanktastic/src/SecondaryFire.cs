/*
 * RAIN action that fires the NPC's secondary weapon once per tick at the position of the
 * GameObject kept under "detected" in the agent's working memory.
 */
using RAIN.Action;
using RAIN.Core;
using UnityEngine;

[RAINAction]
public class SecondaryFire : RAINAction {

    private WeaponController weapon;
 
    public SecondaryFire() {
    }

    public override void Start(AI ai) {
        base.Start(ai);

        // The weapon is looked up once in Start and reused by every Execute call.
        weapon = ai.Body.GetComponent<NPC>().secondaryWeapon;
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
