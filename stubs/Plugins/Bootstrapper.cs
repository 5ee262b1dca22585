// Stand-in for the Android store bootstrapper plug-in: reports a plain Android device.
public static class Bootstrapper
{
	public enum AndroidPlatform
	{
		ANDROID
	}

	public static AndroidPlatform GetCurrentAndroidPlatform ()
	{
		return AndroidPlatform.ANDROID;
	}
}
