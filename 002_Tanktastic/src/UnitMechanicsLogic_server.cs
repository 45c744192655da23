/*
 * Declares an empty MonoBehaviour; unlike the owner and proxy variants, it does not derive from
 * UnitMechanicsLogic.
 */
using UnityEngine;

public class UnitMechanicsLogic_server : MonoBehaviour {}
