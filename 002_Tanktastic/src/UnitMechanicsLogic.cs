/*
 * Chooses the mechanics component for a unit: units belonging to the local player get the owner
 * variant and all others get the proxy variant. The chosen component is added to the unit's own
 * object and returned. The default Respawn only waits one frame.
 */
using UnityEngine;
using System.Collections;

public abstract class UnitMechanicsLogic : MonoBehaviour {

    public abstract UnitGameLogic unitGameLogic { get; set; }
    protected abstract Game game { get; set; }

    public static UnitMechanicsLogic InitializeUnitMechanics(UnitGameLogic script) {
        // Compares network ids with the local player to decide ownership.
        if (script.player.online.networkPlayer.id == Player.GetLocal().online.networkPlayer.id) {
            script.gameObject.AddComponent<UnitMechanicsLogic_owner>();
            return script.gameObject.GetComponent<UnitMechanicsLogic_owner>();
        } else {
            script.gameObject.AddComponent<UnitMechanicsLogic_proxy>();
            return script.gameObject.GetComponent<UnitMechanicsLogic_proxy>();
        }
    }

    public virtual IEnumerator Respawn () {
        yield return null;
    }
}
