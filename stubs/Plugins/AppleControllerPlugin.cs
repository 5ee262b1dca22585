// Stand-in for the iOS game-controller plug-in: this machine has no controllers attached.
public static class AppleControllerPlugin
{
	public static int GetControllers()
	{
		return 0;
	}
}
