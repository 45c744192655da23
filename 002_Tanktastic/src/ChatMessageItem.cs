/*
 * Holds the sender id and username of one clickable chat line.
 */
using MongoDB.Bson;
using UnityEngine;


public class ChatMessageItem : MonoBehaviour
{
    public ObjectId userID = ObjectId.Empty;
    public string username = string.Empty;
}
