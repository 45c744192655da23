/*
 * An empty component whose only effect is to require a SocketIOConnection on its GameObject.
 */
using UnityEngine;

[RequireComponent(typeof(SocketIOConnection))]
public class StatisticSocket : MonoBehaviour
{
}
