/*
 * Holds no members; it only forces a Collider onto its object.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class ButtonKeysLogin : MonoBehaviour
{
}
