/*
 * Shows notifications as a vertical stack of NGUI items. Each item disappears after _delay seconds
 * or when its close button is pressed. Items are laid out 151 units apart. Removal destroys the
 * item and repositions the rest so no gap remains. Instance points to the most recently awakened
 * component.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Tanktastic;

public class NotificationMessages : MonoBehaviour {
	public GameObject parent;
	public GameObject notificationItem;
	
	public static NotificationMessages Instance { get; private set; }

	private int _countNotifications;
	private float _delay = 10;
	
	private List<GameObject> _listNotificationObjects = new List<GameObject>(); 
	
	private void Awake () {
		Instance = this;
	}
	
	public void Add (Tanktastic.Notification notification) {
		AddNotificationItem(notification);
	}
	
	public void OnCloseNotificationClick () {
		// The close button is a child of the item, so its parent is the object to remove.
		GameObject obj = UICamera.selectedObject.transform.parent.gameObject;
		RemoveNotification(obj);
	}
	
	private void AddNotificationItem (Tanktastic.Notification notification) {
		GameObject obj = NGUITools.AddChild(parent, notificationItem);
		(obj.transform.Find("Label - Title")).GetComponent<UILabel>().text = notification.title;
		(obj.transform.Find("Label - Content")).GetComponent<UILabel>().text = notification.content;
		EventDelegate.Add(obj.transform.Find("Button - Close").GetComponent<UIButton>().onClick, OnCloseNotificationClick);
		// New items go below the existing ones: with two already shown, the third sits at y =
		// -302.
		obj.transform.localPosition = new Vector3(0f, -151 * _countNotifications, 0f);

		obj.name = "Notification " + _countNotifications;
		_countNotifications++;
		_listNotificationObjects.Add(obj);
		// The timer passes obj along, and if the item was already closed, its later removal is
		// ignored by the Contains check.
		StartCoroutine("WaitRemovig", obj);
	}
	
	private void Reposition () {
		for (int i = 0; i < _listNotificationObjects.Count; ++i) {
			_listNotificationObjects[i].transform.localPosition = new Vector3(0f, -i * 151);
		}
	}
	
	private IEnumerator WaitRemovig (GameObject obj) {
		yield return new WaitForSeconds(_delay);
		RemoveNotification(obj);
	}
	
	private void RemoveNotification (GameObject obj) {
		if (!_listNotificationObjects.Contains(obj))
			return;
			
		_listNotificationObjects.Remove(obj);
		Destroy(obj);
		_countNotifications--;
		// Positions are rebuilt from list order, so the remaining items close up from the top.
		Reposition();
	}
}
