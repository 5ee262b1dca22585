/*
 * A box that either breaks when hit or is knocked away with a material flash. Breaking may spawn a
 * monster or items, frees its tile and removes the object after two seconds. Update detects falls
 * and plays a landing animation and sound.
 */
using UnityEngine;

public class EpicPuzzleBox : Entity
{

	bool _grounded;
	bool _dropping;
	public GameObject destructionEffect;
	public bool destroyedOnHit;
	public Vector3 onHitVector = new Vector3(0,1,0);
	public float hitForce = 5f;
	public float flashMaterialDuration = 0.5f;
	Material[] materials;
	public string hitGroundSound = "falling-object";
	ExplodeItems exploder;
	public float monsterProbability;
	public Tile myTile;
	protected override void OnAwake()
	{
		base.OnAwake();
		Renderer[] renderers = transform.FindComponents<Renderer>();
		materials = new Material[renderers.Length];
		for (int n = 0; n < materials.Length; n++)
		{
			// Renderer.material yields a material instance per renderer, so the flash changes only
			// this box.
			materials[n] = renderers[n].material;
		}
		exploder = GetComponent<ExplodeItems>();
	}
	
	protected override void HandleHit (Entity attacker)
	{
		// Once broken the component is disabled, so any later hit stops here.
		if (!enabled)
		{
			return;
		}
		
		base.HandleHit(attacker);
		if (destroyedOnHit)
		{
			SetHittable(false);
			GameObject effect = null;
			if (destructionEffect != null)
			{
				
				effect = Instantiate(destructionEffect, transform.position, Quaternion.identity) as GameObject;
			}
			if (exploder != null)
			{
				if (Random.value < monsterProbability)
				{
					exploder.SpawnMonster("Blockold Stealer");

				}
				else
				{
					exploder.Explode(3);
				}
			}
			
			foreach (Renderer r in transform.FindComponents<Renderer>())
			{
				r.enabled = false;
			}
			if (myTile != null)
			{
				myTile.walkable = true;
			}
			enabled = false;
			collider.enabled = false;
			if (effect != null)
			{
				Destroy(effect, 1.75f);
			}
			Destroy(gameObject, 2);
		}
		else
		{
			Vector3 push = cachedPosition - attacker.cachedPosition;
			// The impulse is the direction from the attacker plus onHitVector, scaled by hitForce:
			// an attacker one unit toward negative x, with the defaults, gives (1,1,0) × 5 =
			// (5,5,0).
			rigidbody.AddForce((push + onHitVector) * hitForce, ForceMode.Impulse);
			StartCoroutine(EpicEffects.FlashMaterial(flashMaterialDuration, materials));
		}
	}
	
	void Update ()
	{
		// Rising more than one unit above ground marks a drop; coming back within 0.1 of ground
		// then plays the hit animation and sound once.
		if (transform.position.y > GameData.instance.groundHeight + 1f)
		{
			_dropping = true;
			_grounded = false;
		}
		if (transform.position.y < GameData.instance.groundHeight+ 0.1f)
		{
			_grounded = true;
		}
		if (_dropping && _grounded)
		{
			_dropping = false;
			PlayAnimationInChildren("hit", new string[]{"_A", "_B"});
			SoundManager.PlaySound(gameObject, hitGroundSound, false);
		}
	}
}
