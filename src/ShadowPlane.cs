/*
 * Keeps a flat shadow under its parent, or under an optional other transform, at GameData's ground
 * height plus an offset. It holds its starting world rotation and updates after all movement each
 * frame. Once the source drops below the ground the shadow hides, and only Restart shows it again.
 */
using UnityEngine;

public class ShadowPlane : MonoBehaviour
{
	public float heightAboveGround = 0.01f;
	public bool UseAnotherTransformAsPosition;
	public Transform anotherTransform;

	private Transform myTransform;
	private Quaternion rotation;

	public static Transform AddTo(Transform parent)
	{
		GameObject shadow = (GameObject)Instantiate(Resources.Load("Prefabs/Objects/effect_shadowplane", typeof(GameObject)));
		shadow.name = "effect_shadowplane";
		shadow.transform.parent = parent;
		shadow.transform.localPosition = Vector3.zero;
		// Awake has already run during Instantiate, so Restart can place the shadow at once.
		shadow.GetComponent<ShadowPlane>().Restart();
		return shadow.transform;
	}

	void Awake()
	{
		myTransform = transform;
		rotation = myTransform.rotation;
	}

	void LateUpdate()
	{
		Transform source = UseAnotherTransformAsPosition && anotherTransform != null ? anotherTransform : myTransform.parent;
		if(source == null)
		{
			return;
		}
		float ground = GameData.instance.groundHeight;
		// With ground 0.1 and offset 0.01, the shadow sits at 0.11 and hides once the source drops
		// below 0.09.
		if(source.position.y < ground - heightAboveGround)
		{
			renderer.enabled = false;
		}
		Vector3 position = source.position;
		position.y = ground + heightAboveGround;
		myTransform.position = position;
		myTransform.rotation = rotation;
	}

	public void Restart()
	{
		renderer.enabled = true;
		LateUpdate();
	}

	public void SetAlpha(float alpha)
	{
		// renderer.material gives this renderer its own material copy, so the alpha change doesn't
		// affect other shadows.
		Color color = renderer.material.color;
		color.a = alpha;
		renderer.material.color = color;
	}

	public void SetScale(float scale)
	{
		myTransform.localScale = new Vector3(scale, scale, scale);
	}
}
