/*
 * Keeps a static reference to the last awakened instance and sets its material's _Blend value,
 * clamped to 0..1.
 */
using UnityEngine;

public class FadeWindowMaterials : MonoBehaviour {
	
	public static FadeWindowMaterials instance;
	
	void Awake(){
		instance = this;
	}
	// Use this for initialization
	void Start () {
		
	}
	
	public void FadeMaterial(float progress) {
		progress = Mathf.Clamp(progress, 0, 1);
		renderer.material.SetFloat("_Blend", progress);
	}
}
