// Stands in for UnityEngine.ScriptableObject: data objects that live outside the scene.
using System;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject
		{
			return (T)CreateInstance(typeof(T));
		}

		public static ScriptableObject CreateInstance(string className)
		{
			Type type = Engine.FindType(className);
			return type == null ? null : CreateInstance(type);
		}

		public static ScriptableObject CreateInstance(Type type)
		{
			ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
			Engine.SendAssetMessages(so);
			return so;
		}
	}
}
