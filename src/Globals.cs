/// <summary>
/// Exposes the fixed 0.1 second hit effect duration through a getter.
/// </summary>
public static class Globals
{
	private const float hitEffectDuration = 0.1f;

	public static float GetHitEffectDuration()
	{
		return hitEffectDuration;
	}
}
