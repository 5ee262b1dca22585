/*
 * Serializable settings for a floater: x, y and scale curves, a color gradient, a length and a
 * scale.
 */
using UnityEngine;

[System.Serializable]
public class Floater {
	public string name;
	public bool menuFloater;
	public bool scaleAsCurve;
	public float scale = 1;
	public float length = 1;
	public Gradient gradient;
	public AnimationCurve xCurve1;
	public AnimationCurve xCurve2;
	public AnimationCurve yCurve1;
	public AnimationCurve yCurve2;
	public AnimationCurve scaleCurve;
}
