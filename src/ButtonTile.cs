/*
 * Base class for pressure-plate tiles. Each tile joins a static list on Awake. An accepted entity
 * entering an active tile in an active object runs GoDown, which sinks the plate, calls the
 * subclass's OnTileDown and flashes the plate. Leaving runs GoUp, which raises the plate after
 * half a second. Each new movement first stops running coroutines, so only one animation moves the
 * plate at a time. Disable lowers the tile without calling OnTileDown and marks it inactive, and
 * DisableAll does this for every registered tile, then empties the list.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public abstract class ButtonTile : SpecialTile
{
	private static List<ButtonTile> allTiles;

	public bool isDown;
	protected bool isMoving;

	protected bool isActive = true;
	
	public string downSound = "pressure-plate-down";
	public string upSound = "pressure-plate-up";
	
	public GameObject changeEffectPrefab;
	private GameObject changeEffect;

	protected abstract void OnTileDown();

	protected abstract Transform activeChild { get;}

	protected System.Collections.IEnumerator FlashTile()
	{
		// The effect is created once and reused for later flashes.
		if(changeEffect == null)
		{
			changeEffect = (GameObject)Instantiate(changeEffectPrefab, transform.position, Quaternion.identity);
		}

		ParticleSystem[] particleSystems = changeEffect.transform.FindComponents<ParticleSystem>();
		
		foreach(ParticleSystem ps in particleSystems)
		{
			ps.Play ();
		}
		
		// The shader multipliers are changed for 0.05 seconds, then set back to their resting
		// values.
		activeChild.renderer.material.SetFloat ("_TextureMultiplier", 0.75f);
		activeChild.renderer.material.SetFloat ("_ColorMultiplier", 0.25f);
		yield return new WaitForSeconds (0.05f);
		activeChild.renderer.material.SetFloat ("_TextureMultiplier", 1f);
		activeChild.renderer.material.SetFloat ("_ColorMultiplier", 0f);

	}

	private void Awake ()
	{
		if(allTiles == null)
		{
			allTiles = new List<ButtonTile>();
		}
		allTiles.Add(this);
		// Subclasses add their own awake logic through OnAwake.
		OnAwake();
	}

	public static List<ButtonTile> GetAll ()
	{
		return allTiles;
	}

	public static void DisableAll ()
	{
		if(allTiles != null)
		{
			foreach(ButtonTile tile in allTiles)
			{
				if(tile != null)
				{
					tile.Disable ();
				}
			}
			allTiles.Clear();
		}
	}

	protected virtual void OnAwake ()
	{
	}

	private IEnumerator GoUp ()
	{
		isMoving = true;

		isDown = false;
		// The plate waits half a second before rising.
		yield return new WaitForSeconds (0.5f);
		
		if(activeChild.renderer != null)
		{
			activeChild.renderer.material.SetFloat ("_TextureMultiplier", 1f);
			activeChild.renderer.material.SetFloat ("_ColorMultiplier", 0f);
		}
		
		float start = activeChild.localPosition.y;

		SoundManager.PlaySound(gameObject, upSound);
		
		float move = 0f;
		
		while(move < 1f)
		{
			// Passing move times 2 as the blend brings the plate to rest after about half a
			// second, because Lerp clamps blends above 1; the loop still runs for about a full
			// second.
			SetTilePosition (start, 0f, move * 2);
			
			yield return null;
			
			move += Time.deltaTime;			
		}
		
		isMoving = false;
	}

	private void SetTilePosition (float start, float end, float t)
	{
		Vector3 pos = activeChild.localPosition;
		pos.y = Mathf.Lerp (start, end, t);
		// The collider must be a BoxCollider, and its center follows the plate, 0.05 above it.
		BoxCollider box = (collider as BoxCollider);
		Vector3 center = box.center;
		center.y = pos.y + 0.05f;
		box.center = center;
		activeChild.localPosition = pos;
		
	}

	private IEnumerator GoDown (bool justGoDown)
	{
		isMoving = true;

		isDown = true;
		
		float start = activeChild.localPosition.y;
		
		SoundManager.PlaySound(gameObject, downSound);
		
		float move = 0f;
		
		
		while(move < 1f)
		{
			// Sinks to -0.075 over about a quarter second, because move grows by four times the
			// frame time.
			SetTilePosition (start, -0.075f, move);
			yield return null;
			
			move += Time.deltaTime * 4f;
		}

		// Disable passes true, which skips OnTileDown and the flash.
		if(!justGoDown)
		{
			OnTileDown();
			yield return StartCoroutine (FlashTile());
		}

		isMoving = false;
	}

	public void Disable ()
	{
		isActive = false;
		
		StopAllCoroutines();
		
		StartCoroutine(GoDown(true));
		OnDeactivated();
	}

	protected virtual void OnDeactivated ()
	{
	}

	protected virtual bool AcceptEntity (Entity entity)
	{
		return true;
	}
	
	public override void EntityEntered (Entity entity)
	{
		base.EntityEntered (entity);
		if(!AcceptEntity(entity))
		{
			return;
		}		
		// Skipped when the object is inactive, because inactive objects cannot start coroutines.
		if(gameObject.activeInHierarchy == false)
		{
			return;	
		}
		if(isActive)
		{
			StopAllCoroutines();	
			StartCoroutine(GoDown(false));
		}
	}
	
	public override void EntityExited (Entity entity, bool destroyed)
	{
		base.EntityExited (entity, destroyed);
		if(!AcceptEntity(entity))
		{
			return;
		}
		if(gameObject.activeInHierarchy == false)
		{
			return;	
		}
		if(isActive)
		{
			StopAllCoroutines();
			StartCoroutine(GoUp ());
		}

		
	}

}
