// Stands in for the outside UI toolkit plug-in: easing curves for its tweens.
using UnityEngine;

public static class Easing
{
	public static class Linear
	{
		public static float easeIn( float t )
		{
			return t;
		}

		public static float easeOut( float t )
		{
			return t;
		}
	}

	public static class Circular
	{
		public static float easeIn( float t )
		{
			return 1f - Mathf.Sqrt( 1f - t * t );
		}

		public static float easeOut( float t )
		{
			t -= 1f;
			return Mathf.Sqrt( 1f - t * t );
		}
	}

	public static class Elastic
	{
		public static float easeIn( float t )
		{
			return 1f - easeOut( 1f - t );
		}

		public static float easeOut( float t )
		{
			if( t <= 0f || t >= 1f )
				return Mathf.Clamp01( t );
			return Mathf.Pow( 2f, -10f * t ) * Mathf.Sin( ( t - 0.075f ) * 2f * Mathf.PI / 0.3f ) + 1f;
		}
	}
}
