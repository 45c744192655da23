/*
 * Keeps one floating HUD widget per unit id, built from a prefab under a parent object, and queues
 * damage, healing, experience and text popups for those widgets. createHudText registers a widget
 * in three id-keyed tables, and also in the NPC list for NPCs; the show methods only queue items
 * for ids already registered. Update drains the queue once per frame and adds each item to the
 * widget's HUDText only if its follow target is drawing and, for players, the unit is alive or
 * just spawned. deleteHudText and deleteAllHudText remove widgets from every table together.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShowHudText : MonoBehaviour
{
		public GameObject HUDTextParent;
		public GameObject prefabHUDText;
		/// <summary>
		/// These three tables share the same keys, because createHudText and deleteHudText add and
		/// remove an id in all of them at once.
		/// </summary>
		public Dictionary<int, GameObject> tableElement = new Dictionary<int, GameObject> ();
		public Dictionary<int, UIFollowTarget> tableFollowTarget = new Dictionary<int, UIFollowTarget> ();
		public Dictionary<int, HUDText> tableHUDText = new Dictionary<int, HUDText> ();
		int _countInList = 0;
		/// <summary>
		/// Pending popups, filled by the show methods and emptied at the end of each Update.
		/// </summary>
		List<HUDTextItem> _listHUDText = new List<HUDTextItem> ();
		/// <summary>
		/// NPC widgets recorded so that UpdateNPCsColor can rebuild them with new team colors.
		/// </summary>
		List<NPCItem> _listNpcItems = new List<NPCItem> ();

		private class HUDTextItem
		{
				public int id;
				public string text = string.Empty;
				public Color color;
				public bool npc;

				public HUDTextItem (int _id, string _text, Color _color, bool _npc)
				{
						id = _id;
						text = _text;
						color = _color;
						npc = _npc;
				}
		}

		private class NPCItem
		{
				public int id;
				public string nickname = string.Empty;
				public byte team;
				public Transform target;

				public NPCItem (int _id, string _nickname, Transform _target, byte _team)
				{
						id = _id;
						nickname = _nickname;
						target = _target;
						team = _team;
				}
		}

		public void Update ()
		{
				if (_listHUDText.Count < 1) {
						return;
				}
				
				for (int i = 0; i < _listHUDText.Count; i++) {
						if (_listHUDText [i].npc) {
								if (tableFollowTarget.ContainsKey (_listHUDText [i].id) && tableFollowTarget [_listHUDText [i].id].isDraw) {
										tableHUDText [_listHUDText [i].id].Add (_listHUDText [i].text, _listHUDText [i].color, 0.1f);
								}
						} else {
								// Player items whose player or game logic is missing are skipped
								// here and then dropped by the Clear below.
								if (Player.Get (_listHUDText [i].id) == null || Player.Get (_listHUDText [i].id).online.unitGameLogic == null)
										continue;
								UnitGameLogic.UnitState unitState = Player.Get (_listHUDText [i].id).online.unitGameLogic.state;
								if (tableFollowTarget.ContainsKey (_listHUDText [i].id) && tableFollowTarget [_listHUDText [i].id].isDraw) {
										if ((unitState == UnitGameLogic.UnitState.Alive) || (unitState == UnitGameLogic.UnitState.JustSpawned)) {
												tableHUDText [_listHUDText [i].id].Add (_listHUDText [i].text, _listHUDText [i].color, 0.1f);
										}
								}
						}
				}

				// Items that could not be shown this frame are discarded, not kept for a later
				// frame.
				_listHUDText.Clear ();
		}

		//отображения нанесённого урона
		public void showHudDamage (int id, float damage, bool npc)
		{
				if (!tableElement.ContainsKey (id)) {
						return;
				}
				// A positive value gets a "+" and the healing color, while zero or negative uses
				// the damage color: 25 gives "+25", -10 gives "-10" and 0 gives "0".
				HUDTextItem item = new HUDTextItem (id, (damage > 0 ? "+" : string.Empty) + damage.ToString (),
                                  (damage > 0 ? Player.Colors.ShowHealingColor : Player.Colors.ShowDamageColor),
                                  npc);
				_listHUDText.Add (item);
		}

		//отображения текста
		public void showHudText (int id, string text)
		{
				if (!tableElement.ContainsKey (id)) {
						return;
				}
				HUDTextItem item = new HUDTextItem (id, Localization.Get (text), Player.Colors.ShowDamageColor, false);
				_listHUDText.Add (item);
		}

		//отображения заработанного опыта
		public void showHudScore (int id, uint exp)
		{
				if (!tableElement.ContainsKey (id)) {
						return;
				}
				HUDTextItem item = new HUDTextItem (id, "+" + exp.ToString (), Player.Colors.ShowExpColor, false);
				_listHUDText.Add (item);
		}

		//создание элемента
		public void createHudText (int id, string nickname, Color col, bool you, Transform target, UnitGameLogic unitGameLogic, bool npc, byte team)
		{
				// Creating an id that already exists destroys the old widget first, so the Add
				// calls below do not throw on a duplicate key.
				if (tableElement.ContainsKey (id)) {
						deleteHudText (id);
				}

				Transform obj = NGUITools.AddChild (HUDTextParent, prefabHUDText).transform;
				UIFollowTarget follTarget = obj.GetComponent<UIFollowTarget> ();
				follTarget.target = target;
				follTarget.targetUnitGameLogic = unitGameLogic;
				follTarget.npc = npc;
				follTarget.team = team;

				// Child 0 holds the HUDText popup, child 1 the nickname label and child 2 a second
				// label tinted with the same color, so the prefab must keep this child order.
				Transform dmgTrfm = obj.GetChild (0);
				if (you) {
						// For the local player the popup is raised and the nickname is left blank.
						dmgTrfm.localPosition = new Vector3 (0, 80, 0);
						obj.GetChild (1).GetComponent<UILabel> ().text = string.Empty;
				} else {
						obj.GetChild (1).GetComponent<UILabel> ().text = nickname;
				}

				obj.GetChild (1).GetComponent<UILabel> ().color = col;
				obj.GetChild (2).GetComponent<UILabel> ().color = col;
				obj.localPosition = new Vector3 (0, 0, 0);
				obj.name = "HudText " + id;
				tableElement.Add (id, obj.gameObject);
				tableFollowTarget.Add (id, follTarget);
				tableHUDText.Add (id, dmgTrfm.GetComponent<HUDText> ());

				if (npc) {
						NPCItem item = new NPCItem (id, nickname, target, team);
						_listNpcItems.Add (item);
				}
		}

		//удаление элемента
		public void deleteHudText (int id)
		{
				if (!tableElement.ContainsKey (id)) {
						return;
				}
				Destroy (tableElement [id]);
				tableElement.Remove (id);
				tableFollowTarget.Remove (id);
				tableHUDText.Remove (id);
				_listNpcItems.RemoveAll (e => e.id == id);
		}

		public void UpdateNPCsColor ()
		{
				// A copy is iterated because createHudText calls deleteHudText, which removes
				// entries from _listNpcItems and would change that list during enumeration.
				List<NPCItem> copy = new List<NPCItem> ();
				foreach (NPCItem item in _listNpcItems) {
						copy.Add (new NPCItem (item.id, item.nickname, item.target, item.team));
				}
				
				foreach (NPCItem item in copy) {
						// Each NPC is rebuilt with a friendly or enemy color chosen from its team,
						// and with no game logic attached.
						createHudText (item.id, item.nickname,
                       (Player.CompareTeams (item.team) ? Player.Colors.FriendlyTeamColor : Player.Colors.EnemyTeamColor),
                       false,
                       item.target,
                       null,
                       true,
                       item.team);	
				}
				copy.Clear ();
		}

		//удаление всех элементов
		public void deleteAllHudText ()
		{
				// Objects are only destroyed inside the loop, and the tables are cleared after it,
				// so the keys are not changed during enumeration.
				foreach (int el in tableElement.Keys) {
						Destroy (tableElement [el]);
				}
				tableElement.Clear ();
				tableFollowTarget.Clear ();
				tableHUDText.Clear ();
				_listNpcItems.Clear ();
		}
}
