// The garage's start panels: the tutorial with its steps, the daily bonus, the new rank, the rate and exit panels,
// and the buffered notifications, as the garage scene held them.
using System;
using UnityEngine;

public static partial class Scenes
{
	static partial void GarageStart() {
		Garage garage = GameObject.Find("Scripts").GetComponent<Garage>();
		Func<string, GameObject> panel = path => SceneTable.Create("UI Root/" + path, typeof(UIPanel));

		// The tour's steps (and their buttons) start hidden; Garage's Awake and the tour show them.
		GameObject tour = panel("Tutorial");
		Tutorial tutorial = tour.AddComponent<Tutorial>();
		garage.panelTutorial = tour;
		foreach (string step in new[] { "randomMatch", "lobby", "workshop", "research", "coins", "friends", "clans", "chat" }) {
			string button = "btn" + char.ToUpper(step[0]) + step.Substring(1);
			GameObject stepPanel = panel("Tutorial/" + step), stepButton = SceneTable.Create("UI Root/Tutorial/" + button);
			typeof(Tutorial).GetField(step).SetValue(tutorial, stepPanel);
			typeof(Tutorial).GetField(button).SetValue(tutorial, stepButton);
			stepPanel.SetActive(false);
			stepButton.SetActive(false);
		}

		// Days 1..5: done and selected marks start off, the amount is set on the day given.
		GameObject daily = panel("panelDayliBonus");
		for (int i = 1; i <= 5; i++) {
			string day = "UI Root/panelDayliBonus/Day " + i + "/";
			SceneTable.Create(day + "Image - Done", typeof(UISprite)).GetComponent<UISprite>().enabled = false;
			SceneTable.Create(day + "Image - Selected", typeof(UISprite)).GetComponent<UISprite>().enabled = false;
			SceneTable.Create(day + "Label - Amount", typeof(UILabel));
			SceneTable.Create(day + "Label - Title", typeof(UILabel));
		}
		daily.SetActive(false);
		garage.panelDayliBonus = daily;

		garage.panelNewRank = panel("panelNewRank");
		garage.imgNewRank = Widget<UISprite>("UI Root/panelNewRank/imgNewRank");
		garage.lblNewRankName = Widget<UILabel>("UI Root/panelNewRank/lblNewRankName");
		garage.lblNewRank = Widget<UILabel>("UI Root/panelNewRank/lblNewRank");
		garage.panelGooglePlayRate = panel("panelGooglePlayRate");
		garage.panelExit = panel("panelExit");

		// Each notification is a copy of this item under the list.
		NotificationMessages messages = SceneTable.Create("UI Root/Notifications", typeof(NotificationMessages)).GetComponent<NotificationMessages>();
		messages.parent = messages.gameObject;
		messages.notificationItem = PrefabTable.Create(null, "Notification", typeof(UISprite));
		PrefabTable.Create(messages.notificationItem, "Label - Title", typeof(UILabel));
		PrefabTable.Create(messages.notificationItem, "Label - Content", typeof(UILabel));
		PrefabTable.Create(messages.notificationItem, "Button - Close", typeof(UIButton));
	}
}
