// Stand-in for the Socket.IO connection component: an empty component, nothing is connected.
using UnityEngine;

public class SocketIOConnection : MonoBehaviour
{
}
