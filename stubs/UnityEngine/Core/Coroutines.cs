// Stand-in for Unity's coroutine scheduler and yield instructions (Coroutine, WaitForSeconds, AsyncOperation ...).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction { }
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction {
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}
	public class AsyncOperation : YieldInstruction {
		internal bool done;
		public bool isDone { get { return done; } }
		/// <summary>
		/// Jumps from 0 to 1 when done; Unity reports intermediate values while loading.
		/// </summary>
		public float progress { get { return done ? 1f : 0f; } }
	}
	public class ResourceRequest : AsyncOperation {
		internal Object loaded;
		public Object asset { get { return loaded; } }
	}
	public abstract class CustomYieldInstruction : IEnumerator {
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public void Reset() { }
	}

	public sealed class Coroutine : YieldInstruction {
		internal MonoBehaviour owner;
		internal string methodName;
		internal IEnumerator root;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal bool done;
		internal int phase, frame;
		internal float resumeAt;
		internal Coroutine waitCo;
		internal AsyncOperation waitOp;
	}

	internal static class Coroutines
	{
		internal const int Frame = 0, Fixed = 1, EndOfFrame = 2;
		static List<Coroutine> running = new List<Coroutine>();

		internal static void Clear() { running.Clear(); }

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName) {
			if (!owner.go.activeInHierarchy) {
				Debug.LogWarning("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine { owner = owner, methodName = methodName, root = routine };
			c.stack.Push(routine);
			running.Add(c);
			Advance(c);
			return c;
		}

		internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> match) {
			foreach (Coroutine c in running.ToArray())
				if (c.owner == (object)owner && match(c)) { c.done = true; running.Remove(c); }
		}

		static void Advance(Coroutine c) {
			while (!c.done) {
				IEnumerator top = c.stack.Peek();
				bool more;
				try { more = top.MoveNext(); } catch (Exception e) { Engine.errors.Add(e); Debug.LogException(e); Finish(c); return; }
				if (c.done) return;
				if (!more) {
					c.stack.Pop();
					if (c.stack.Count == 0) { Finish(c); return; }
					continue;
				}
				object y = top.Current;
				c.phase = Frame; c.frame = Time.frameCount; c.resumeAt = 0f; c.waitCo = null; c.waitOp = null;
				if (y is IEnumerator nested) { c.stack.Push(nested); continue; }
				if (y is WaitForSeconds w) c.resumeAt = Time.time + w.seconds;
				else if (y is WaitForEndOfFrame) c.phase = EndOfFrame;
				else if (y is WaitForFixedUpdate) c.phase = Fixed;
				else if (y is Coroutine other) { if (!other.done) c.waitCo = other; }
				else if (y is AsyncOperation op) c.waitOp = op;
				return;
			}
		}

		static void Finish(Coroutine c) {
			c.done = true;
			running.Remove(c);
			foreach (Coroutine w in running.ToArray())
				if (w.waitCo == c && !w.done) { w.waitCo = null; Advance(w); }
		}

		internal static void Resume(int phase) {
			foreach (Coroutine c in running.ToArray()) {
				if (c.done || c.phase != phase) continue;
				if (c.owner.destroyed) { c.done = true; running.Remove(c); continue; }
				if (phase == Frame && (c.frame >= Time.frameCount || c.resumeAt > Time.time
					|| (c.waitCo != null && !c.waitCo.done) || (c.waitOp != null && !c.waitOp.isDone))) continue;
				Advance(c);
			}
		}
	}
}
