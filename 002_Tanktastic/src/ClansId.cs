// Tag component: holds the clan id on a clan-list row's "Background".
using MongoDB.Bson;
using UnityEngine;

public class ClansId : MonoBehaviour
{
	public ObjectId Id;
}
