/*
 * Plays lists of effects tied to character events. Setting a phase stops any running sequences and
 * starts one coroutine for each phase whose event matches. Each coroutine goes through its effects
 * in order. For each effect it waits the effect's delay, then applies its animation, sound,
 * spawned prefab, visibility change and message.
 */
using System.Collections;
using UnityEngine;

public class EffectSequencer : MonoBehaviour
{
	[System.Serializable]
	public class Effect
	{
		public float delay;
		public string animationName;
		public float crossFadeLength;
		public string sound;
		public GameObject prefab;
		public Vector3 offset;
		public string message;
		public bool setVisible;
		public bool visible;
	}

	[System.Serializable]
	public class Phase
	{
		public CharacterEvent characterEvent;
		public Effect[] effects;
	}

	public Phase[] phases;

	public CharacterEvent currentPhase;

	public void SetCurrentPhase(CharacterEvent characterEvent)
	{
		currentPhase = characterEvent;
		// Stopping first means a new phase cuts off the remaining effects of the previous one.
		StopAllCoroutines();
		if(phases == null)
		{
			return;
		}
		foreach(Phase phase in phases)
		{
			if(phase.characterEvent == characterEvent)
			{
				StartCoroutine(Play(phase));
			}
		}
	}

	IEnumerator Play(Phase phase)
	{
		GameCharacter character = GetComponent<GameCharacter>();
		foreach(Effect effect in phase.effects)
		{
			// Delays add up: effects with delays of 1 and 2 fire at 1 second and at 3 seconds.
			if(effect.delay > 0)
			{
				yield return new WaitForSeconds(effect.delay);
			}
			if(!string.IsNullOrEmpty(effect.animationName))
			{
				// Animating through the character lets it record the clip as its current
				// animation. Without a character, this object's own Animation crossfades the clip
				// directly.
				if(character != null)
				{
					character.PlayAnimation(effect.animationName, effect.crossFadeLength);
				}
				else
				{
					animation.CrossFade(effect.animationName, effect.crossFadeLength);
				}
			}
			if(!string.IsNullOrEmpty(effect.sound))
			{
				SoundManager.PlaySound(gameObject, effect.sound);
			}
			if(effect.prefab != null)
			{
				GameObject spawned = (GameObject)Instantiate(effect.prefab);
				// The spawned object is parented to this one at the effect's offset, so it follows
				// this object as it moves.
				spawned.transform.parent = transform;
				spawned.transform.localPosition = effect.offset;
			}
			if(effect.setVisible && character != null)
			{
				character.SetVisible(effect.visible, false);
			}
			if(!string.IsNullOrEmpty(effect.message))
			{
				SendMessage(effect.message, SendMessageOptions.DontRequireReceiver);
			}
		}
	}
}
