// Stands in for UnityEngine.Application: the platform, paths and level loading, as the host sets them.
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		public static RuntimePlatform platform { get { return Engine.platform; } }
		public static bool isEditor { get { return Engine.isEditor; } }
		public static bool isPlaying { get { return true; } }
		public static string loadedLevelName { get; internal set; } = "";
		public static int loadedLevel { get; internal set; } = -1;

		public static string persistentDataPath
		{
			get
			{
				Directory.CreateDirectory(Engine.persistentDataPath);
				return Engine.persistentDataPath;
			}
		}

		public static string dataPath
		{
			get { return Path.GetDirectoryName(Path.GetFullPath(Engine.resourcesPath)); }
		}

		public static void LoadLevel(string name)
		{
			if (Engine.inFrame)
				Engine.pendingLevel = name;
			else
				Engine.LoadScene(name);
		}

		public static void OpenURL(string url)
		{
			// This only logs the URL; Unity hands it to the system to open.
			Debug.Log("OpenURL: " + url);
		}

		public static void Quit()
		{
			Debug.Log("Application.Quit");
			Engine.quitRequested = true;
			foreach (MonoBehaviour m in Engine.behaviours.ToArray())
				if (!m.destroyed && m.go.activeInHierarchy)
					Messages.Send(m, "OnApplicationQuit");
		}
	}
}
