/*
 * Plays named clips from Resources/Sounds on a target's AudioSource, adding one if needed, and
 * fades a source out as a coroutine. The sound setting is read once at class initialization.
 */
using System.Collections;
using UnityEngine;

public static class SoundManager
{
	public static bool enabled = PlayerPrefs.GetInt("sound", 1) == 1;

	public static void PlaySound(GameObject target, string soundName, bool loop = false, float delay = 0f)
	{
		if (!enabled || string.IsNullOrEmpty(soundName))
		{
			return;
		}
		AudioClip clip = (AudioClip)Resources.Load("Sounds/" + soundName, typeof(AudioClip));
		if (clip == null)
		{
			return;
		}
		AudioSource source = target.GetComponent<AudioSource>();
		if (source == null)
		{
			source = target.AddComponent<AudioSource>();
		}
		// Looping or delayed sounds replace the source's clip, while plain sounds play as
		// one-shots over whatever is already playing.
		if (loop || delay > 0f)
		{
			source.clip = clip;
			source.loop = loop;
			source.PlayDelayed(delay);
		}
		else
		{
			source.PlayOneShot(clip);
		}
	}

	public static IEnumerator FadeOut(GameObject target)
	{
		AudioSource source = target.GetComponent<AudioSource>();
		if (source == null)
		{
			yield break;
		}
		float startVolume = source.volume;
		for (float t = 0; t < 1; t += Time.deltaTime)
		{
			// Fades linearly over about one second, so volume 0.8 is 0.4 halfway through. The
			// original volume is restored after Stop.
			source.volume = startVolume * (1 - t);
			yield return null;
		}
		source.Stop();
		source.volume = startVolume;
	}
}
