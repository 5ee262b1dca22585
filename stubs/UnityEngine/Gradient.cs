// Stand-in for UnityEngine.Gradient and its keys: colours and alphas interpolated linearly between keys.
using System;

namespace UnityEngine
{
	[Serializable]
	public struct GradientColorKey
	{
		public Color color;
		public float time;

		public GradientColorKey(Color col, float time)
		{
			color = col;
			this.time = time;
		}
	}

	[Serializable]
	public struct GradientAlphaKey
	{
		public float alpha;
		public float time;

		public GradientAlphaKey(float alpha, float time)
		{
			this.alpha = alpha;
			this.time = time;
		}
	}

	[Serializable]
	public class Gradient
	{
		public GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
		public GradientAlphaKey[] alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

		public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
		{
			// The caller's arrays are stored as they are, so later edits to them change this
			// gradient, unlike Unity, which copies the keys.
			this.colorKeys = colorKeys;
			this.alphaKeys = alphaKeys;
		}

		public Color Evaluate(float time)
		{
			Color c = Color.white;
			int n = colorKeys.Length;
			if (n > 0)
			{
				int i = 0;
				while (i < n && colorKeys[i].time < time)
					i++;
				if (i == 0)
					c = colorKeys[0].color;
				else if (i == n)
					c = colorKeys[n - 1].color;
				else
				{
					GradientColorKey a = colorKeys[i - 1], b = colorKeys[i];
					c = Color.Lerp(a.color, b.color, b.time > a.time ? (time - a.time) / (b.time - a.time) : 1f);
				}
			}
			n = alphaKeys.Length;
			if (n > 0)
			{
				int i = 0;
				while (i < n && alphaKeys[i].time < time)
					i++;
				if (i == 0)
					c.a = alphaKeys[0].alpha;
				else if (i == n)
					c.a = alphaKeys[n - 1].alpha;
				else
				{
					GradientAlphaKey a = alphaKeys[i - 1], b = alphaKeys[i];
					c.a = Mathf.Lerp(a.alpha, b.alpha, b.time > a.time ? (time - a.time) / (b.time - a.time) : 1f);
				}
			}
			else
				c.a = 1f;
			return c;
		}
	}
}
