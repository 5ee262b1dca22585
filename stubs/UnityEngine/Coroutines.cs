// Stands in for Unity's coroutine types: Coroutine, the yield instructions and their scheduling.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public void Reset() { }
	}

	internal enum CoroutinePhase { FixedUpdate, Update, EndOfFrame }

	public sealed class Coroutine : YieldInstruction
	{
		internal static readonly List<Coroutine> all = new List<Coroutine>();

		internal readonly MonoBehaviour owner;
		internal readonly IEnumerator routine;
		internal readonly string methodName;
		internal bool done;
		Coroutine waiter;
		object wait;
		double resumeAt;
		int lastFrame = -1;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			this.owner = owner;
			this.routine = routine;
			this.methodName = methodName;
		}

		internal void Advance()
		{
			lastFrame = Time.frameCount;
			bool more;
			try
			{
				more = routine.MoveNext();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				more = false;
			}
			if (done)
				return;
			if (!more)
			{
				done = true;
				if (waiter != null && !waiter.done)
					waiter.Advance();
				return;
			}
			wait = routine.Current;
			if (wait is WaitForSeconds)
				resumeAt = Time.now + ((WaitForSeconds)wait).seconds;
			else if (wait is IEnumerator && !(wait is CustomYieldInstruction))
				wait = owner.StartCoroutine((IEnumerator)wait);
			if (wait is Coroutine && !((Coroutine)wait).done)
				((Coroutine)wait).waiter = this;
		}

		bool Ready(CoroutinePhase phase)
		{
			if (wait is WaitForFixedUpdate)
				return phase == CoroutinePhase.FixedUpdate;
			if (wait is WaitForEndOfFrame)
				return phase == CoroutinePhase.EndOfFrame;
			if (phase != CoroutinePhase.Update || lastFrame == Time.frameCount)
				return false;
			if (wait is WaitForSeconds)
				return Time.now >= resumeAt;
			if (wait is Coroutine)
				return ((Coroutine)wait).done;
			if (wait is WWW)
				return ((WWW)wait).isDone;
			if (wait is CustomYieldInstruction)
				return !((CustomYieldInstruction)wait).keepWaiting;
			return true;
		}

		internal static void Resume(CoroutinePhase phase)
		{
			foreach (Coroutine c in all.ToArray())
				if (!c.done && c.Ready(phase))
					c.Advance();
			all.RemoveAll(c => c.done);
		}
	}
}
