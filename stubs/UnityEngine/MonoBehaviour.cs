// Stands in for UnityEngine.MonoBehaviour: script messages found by name, coroutines and Invoke.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool started;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return StartCoroutine(routine, null);
		}

		public Coroutine StartCoroutine(string methodName)
		{
			return StartCoroutine(methodName, null);
		}

		public Coroutine StartCoroutine(string methodName, object value)
		{
			MethodInfo method = Messages.Find(GetType(), methodName);
			return StartCoroutine((IEnumerator)method.Invoke(this, method.GetParameters().Length == 0 ? null : new object[] { value }), methodName);
		}

		Coroutine StartCoroutine(IEnumerator routine, string methodName)
		{
			if (!go.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine(this, routine, methodName);
			Coroutine.all.Add(c);
			c.Advance();
			return c;
		}

		public void StopCoroutine(string methodName)
		{
			foreach (Coroutine c in Coroutine.all)
				if (c.owner == this && c.methodName == methodName)
					c.done = true;
		}

		public void StopCoroutine(IEnumerator routine)
		{
			foreach (Coroutine c in Coroutine.all)
				if (c.owner == this && c.routine == routine)
					c.done = true;
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null && routine.owner == this)
				routine.done = true;
		}

		public void StopAllCoroutines()
		{
			foreach (Coroutine c in Coroutine.all)
				if (c.owner == this)
					c.done = true;
		}

		public void Invoke(string methodName, float time)
		{
			InvokeRepeating(methodName, time, 0f);
		}

		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			Engine.invokes.Add(new Invocation { owner = this, methodName = methodName, at = Time.now + time, repeatRate = repeatRate });
		}

		public void CancelInvoke()
		{
			Engine.invokes.RemoveAll(i => i.owner == this);
		}

		public void CancelInvoke(string methodName)
		{
			Engine.invokes.RemoveAll(i => i.owner == this && i.methodName == methodName);
		}

		public bool IsInvoking()
		{
			return Engine.invokes.Exists(i => i.owner == this);
		}

		public bool IsInvoking(string methodName)
		{
			return Engine.invokes.Exists(i => i.owner == this && i.methodName == methodName);
		}

		internal void Halt()
		{
			StopAllCoroutines();
			CancelInvoke();
		}
	}

	internal sealed class Invocation
	{
		public MonoBehaviour owner;
		public string methodName;
		public double at;
		public float repeatRate;
	}

	internal static class Messages
	{
		static readonly Dictionary<(Type, string), MethodInfo> cache = new Dictionary<(Type, string), MethodInfo>();
		static readonly Dictionary<MethodInfo, bool> takesArgument = new Dictionary<MethodInfo, bool>();

		public static MethodInfo Find(Type type, string name)
		{
			MethodInfo found;
			if (cache.TryGetValue((type, name), out found))
				return found;
			for (Type t = type; t != null && found == null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && m.GetParameters().Length <= 1)
					{
						found = m;
						takesArgument[m] = m.GetParameters().Length == 1;
						break;
					}
			return cache[(type, name)] = found;
		}

		public static bool Send(Object target, string name, object value = null)
		{
			MethodInfo m = Find(target.GetType(), name);
			if (m == null)
				return false;
			try
			{
				object result = m.Invoke(target, takesArgument[m] ? new object[] { value } : null);
				if (result is IEnumerator && target is MonoBehaviour)
					((MonoBehaviour)target).StartCoroutine((IEnumerator)result);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
			}
			return true;
		}
	}
}
