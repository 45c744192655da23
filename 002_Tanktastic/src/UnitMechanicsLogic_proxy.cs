/*
 * Mechanics component for units controlled elsewhere. It holds pose values for the chassis, turret
 * and gun, and links to the proxy game logic in Start.
 */
using UnityEngine;

public class UnitMechanicsLogic_proxy : UnitMechanicsLogic {

    private UnitGameLogic_proxy unitGameLogic_proxy;

    public override UnitGameLogic unitGameLogic { get; set; }
    protected override Game game { get; set; }

    /// <summary>
    /// Public pose fields; this class neither reads nor writes them.
    /// </summary>
    public Vector3 chassisPosition = Vector3.zero;
    public Quaternion chassisRotation = Quaternion.identity;
    public Quaternion turretRotation = Quaternion.identity;
    public Quaternion gunRotation = Quaternion.identity;

    private void Start()
    {
        unitGameLogic = GetComponent<UnitGameLogic>();
        // Requires a UnitGameLogic on the same object.
        unitGameLogic_proxy = unitGameLogic.asProxy;
    }
}
