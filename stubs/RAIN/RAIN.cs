// Stand-in for the RAIN AI library: the agent (AI with its Body and working memory) and the base of custom actions.
using System;
using UnityEngine;

namespace RAIN.Core
{
	public class AI
	{
		public GameObject Body;
		public Memory WorkingMemory = new Memory();
	}

	// Nothing senses the world here, so the memory holds no items.
	public class Memory
	{
		public T GetItem<T>(string itemName) {
			return default(T);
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
