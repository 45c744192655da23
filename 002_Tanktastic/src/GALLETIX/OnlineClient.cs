/*
 * Declares an empty Unity component in the GALLETIX namespace.
 */
using UnityEngine;

namespace GALLETIX {
    public class OnlineClient: MonoBehaviour {
    }
}
