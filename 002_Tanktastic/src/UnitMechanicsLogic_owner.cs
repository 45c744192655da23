/*
 * Mechanics component for the locally owned unit. It links itself to the owner game logic in Awake
 * and moves its object to LocalUnitLayer in Start.
 */
using UnityEngine;

public class UnitMechanicsLogic_owner : UnitMechanicsLogic {

    private UnitGameLogic_owner unitGameLogic_owner;
    private Transform _transform;

    public override UnitGameLogic unitGameLogic { get; set; }
    protected override Game game { get; set; }

    private void Awake () {
        unitGameLogic = GetComponent<UnitGameLogic_owner>();
        // asOwner is read from the component fetched just above, so a UnitGameLogic_owner must be
        // on the same object.
        unitGameLogic_owner = unitGameLogic.asOwner;
    }

    private void Start () {
        _transform = transform;
        gameObject.layer = LayerMask.NameToLayer("LocalUnitLayer");
    }

}
