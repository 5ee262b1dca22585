/*
 * Coroutines that briefly tint materials, usually to white, by raising the shader's color
 * multiplier and halving its texture multiplier, and then restore them after a delay. A
 * _ColorMultiplier above 0.9 is treated as a flash already in progress, and no new flash is
 * started.
 */
using UnityEngine;
using System.Collections;

public class EpicEffects
{
	public static IEnumerator FlashMaterial(float duration, params Material[] materials){
		var originalColors = new Color[materials.Length];
		// Only the first material's multiplier is checked to decide whether a flash is already
		// running.
		if(materials[0].HasProperty("_ColorMultiplier") && materials[0].GetFloat("_ColorMultiplier") > 0.9f){
			yield break;
		}
		for(int i = 0; i < materials.Length; i++){
			var material = materials[i];
			if(!material.HasProperty("_Color")){
				continue;
			}
			// Materials without _Color are skipped, and their slots in originalColors are left at
			// the default color.
			originalColors[i] = material.color;
			material.color = Color.white;
			material.SetFloat("_TextureMultiplier", 0.5f);
			material.SetFloat("_ColorMultiplier", 1f);
		}
		yield return new WaitForSeconds(duration);
		for(int i = 0; i < materials.Length; i++){
			var material = materials[i];
			if(!material.HasProperty("_Color")){
				continue;
			}
			// The multipliers are reset to the fixed values 1 and 0, not to values read before the
			// flash.
			material.SetFloat("_TextureMultiplier", 1f);
			material.SetFloat("_ColorMultiplier", 0f);
			material.color = originalColors[i];
		}
	}

	public static IEnumerator FlashMaterial(Material material, float duration, Color? colorParameter = null){
		if(!material.HasProperty("_Color")){
			yield break;
		}
		if(material.GetFloat("_ColorMultiplier") > 0.9f){
			yield break;
		}
		var color = colorParameter.HasValue ? colorParameter.Value : Color.white;
		var originalColor = material.color;
		// Both multipliers are saved so that exactly the values from before the flash are restored
		// afterwards.
		var textureMultiplier = material.GetFloat("_TextureMultiplier");
		var colorMultiplier = material.GetFloat("_ColorMultiplier");
		material.color = color;
		material.SetFloat("_TextureMultiplier", 0.5f);
		material.SetFloat("_ColorMultiplier", 1f);
		yield return new WaitForSeconds(duration);
		material.SetFloat("_TextureMultiplier", textureMultiplier);
		material.SetFloat("_ColorMultiplier", colorMultiplier);
		material.color = originalColor;
	}
}
