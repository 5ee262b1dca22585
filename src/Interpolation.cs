/// <summary>
/// Quadratic ease-in, where t of 0.5 from 0 to 10 gives 2.5.
/// </summary>
public static class Interpolation
{
	public static float EaseIn(float start, float end, float t)
	{
		return start + (end - start) * t * t;
	}
}
