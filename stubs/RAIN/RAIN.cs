// Stand-in for the RAIN AI library: the AI rig on a body, its AI (working memory, a plain sensor, a mind of custom actions) and the base of custom actions.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RAIN.Core
{
	using RAIN.Minds;
	using RAIN.Perception.Sensors;

	// The component on an AI's body: each frame its AI senses, then its mind runs the actions.
	public class AIRig : MonoBehaviour
	{
		public AI AI = new AI();

		void Awake() {
			AI.Body = gameObject;
		}

		void Update() {
			AI.Senses.Sense(AI);
			AI.Mind.Think(AI);
		}
	}

	[Serializable]
	public class AI
	{
		public GameObject Body;
		public Memory WorkingMemory = new Memory();
		public VisualSensor Senses = new VisualSensor();
		public Mind Mind = new Mind();
	}

	public class Memory
	{
		readonly Dictionary<string, object> items = new Dictionary<string, object>();

		public T GetItem<T>(string itemName) {
			return items.TryGetValue(itemName, out object value) && value is T ? (T)value : default(T);
		}

		public void SetItem<T>(string itemName, T value) {
			items[itemName] = value;
		}
	}
}

namespace RAIN.Minds
{
	using RAIN.Action;
	using RAIN.Core;

	// The behaviour tree as a list of custom-action nodes, all ticked each frame. A node runs while its
	// constraint (a working-memory bool, "!name" while it is false; none means always) holds: its action is
	// started once, then executed each frame while it returns RUNNING. When it ends, the node starts it again on the next frame, or
	// `Wait` seconds after a success.
	[Serializable]
	public class Mind
	{
		public List<Node> Nodes = new List<Node>();

		[Serializable]
		public class Node
		{
			public string Action;
			public string Constraint;
			public float Wait;

			[NonSerialized] internal RAINAction action;
			[NonSerialized] internal bool running;
			[NonSerialized] internal float next;
		}

		public void Think(AI ai) {
			foreach (Node node in Nodes) {
				if (node.Constraint != null && ai.WorkingMemory.GetItem<bool>(node.Constraint.TrimStart('!')) == node.Constraint.StartsWith("!")) {
					node.running = false;
					continue;
				}
				if (!node.running) {
					if (Time.time < node.next) continue;
					if (node.action == null) node.action = (RAINAction)Activator.CreateInstance(Engine.FindType(node.Action));
					node.action.Start(ai);
					node.running = true;
				}
				RAINAction.ActionResult result = node.action.Execute(ai);
				if (result != RAINAction.ActionResult.RUNNING) {
					node.running = false;
					node.next = result == RAINAction.ActionResult.SUCCESS ? Time.time + node.Wait : 0f;
				}
			}
		}
	}
}

namespace RAIN.Perception.Sensors
{
	using RAIN.Core;

	// The plain sensor: puts the nearest unit (tagged "Unit", or "Player" for the local player's) of another
	// team within Range into working memory as "detected", or null when there is none.
	[Serializable]
	public class VisualSensor
	{
		public float Range = 100f;

		// The team of a unit, as the game keeps it (the host sets it); -1 for an object of no team.
		public static Func<GameObject, int> TeamOf = go => -1;

		public void Sense(AI ai) {
			int team = TeamOf(ai.Body);
			Vector3 position = ai.Body.transform.position;
			GameObject detected = null;
			float nearest = Range;
			foreach (GameObject unit in GameObject.FindGameObjectsWithTag("Unit").Concat(GameObject.FindGameObjectsWithTag("Player"))) {
				float distance = Vector3.Distance(unit.transform.position, position);
				if (unit == ai.Body || TeamOf(unit) == team || distance > nearest) continue;
				detected = unit;
				nearest = distance;
			}
			ai.WorkingMemory.SetItem("detected", detected);
		}
	}
}

namespace RAIN.Action
{
	using RAIN.Core;

	[AttributeUsage(AttributeTargets.Class)]
	public class RAINActionAttribute : Attribute
	{
	}

	public class RAINAction
	{
		public enum ActionResult { SUCCESS, RUNNING, FAILURE }

		public virtual void Start(AI ai) { }

		public virtual ActionResult Execute(AI ai) {
			return ActionResult.SUCCESS;
		}
	}
}
