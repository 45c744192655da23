// Stand-in for Unity's AndroidJavaClass: there is no Java side, so static calls are only logged.
using System;

namespace UnityEngine
{
	public class AndroidJavaClass : IDisposable
	{
		private readonly string className;

		public AndroidJavaClass(string className) {
			this.className = className;
		}

		public void CallStatic(string methodName, params object[] args) {
			Debug.Log("[Android] " + className + "." + methodName + "(" + string.Join(", ", args) + ")");
		}

		public void Dispose() { }
	}
}
