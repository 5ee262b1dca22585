/*
 * Sets this light's color and intensity between start and end values by shared progress, at Start
 * and each frame if updateInRealTime.
 */
using UnityEngine;

public class ProgressLighting : MonoBehaviour {
    public Color startColor;
    public Color endColor;
    public bool updateInRealTime;

    public float startIntensity;
    public float endIntensity;

	// Use this for initialization
	void Start () {
        UpdateLight();
	}

    public void UpdateLight()
    {
        // Lerp clamps progress to 0..1, so 0.5 gives each range's midpoint.
        light.color = Color.Lerp(startColor, endColor, EpicData.epicInstance.debugProgress);
        light.intensity = Mathf.Lerp(startIntensity, endIntensity, EpicData.epicInstance.debugProgress);
    }
    void Update()
    {
        if (updateInRealTime)
        {
            UpdateLight();
        }
    }
}
