/*
 * A music player created on first use as a GameObject with a looping AudioSource; static methods
 * drive fading coroutines on that one object. Play ignores the clip already set as current and
 * stops running coroutines. With nothing current it fades the new clip in; otherwise it fades the
 * old one out first, then switches. PlayQueued fades out, then plays the given clips once each,
 * back to back. Stop clears current, so the next Play fades in from silence.
 */
using System.Collections;
using UnityEngine;

public class MusicPlayer : MonoBehaviour {
	private static MusicPlayer _instance;
	private AudioClip current;
	private float maxVolume = 1;
	
	private static MusicPlayer instance {
		get {
			if (_instance == null) {
				GameObject go = new GameObject("Music Player");

				go.AddComponent<AudioSource>();
				_instance = go.AddComponent<MusicPlayer>();
				go.audio.loop = true;
			}
			
			return _instance;
		}
	}
	
	private IEnumerator Fade(bool fadeIn, AudioClip clip, float speed = 1, bool dontFadeInNew = false) {
		// Time advances by deltaTime * multip * speed, so at speed 1 a fade-in takes about 5
		// seconds and a fade-out about 0.5 seconds.
		float multip = fadeIn ? 0.2f : 2f;
		float min, max;
		if (fadeIn && !dontFadeInNew) {
			min = 0;
			max = maxVolume;
		} else if (fadeIn && dontFadeInNew) {
			min = maxVolume;
			max = maxVolume;
		} else {
			min = maxVolume;
			max = 0;
		}

		if (fadeIn && clip != null) {
			audio.clip = clip;
			audio.Play();
		}

		if (!fadeIn || (fadeIn && !dontFadeInNew)) {
			for (float t = 0; t < 1; t += Time.deltaTime * multip * speed) {
				audio.volume = Mathf.Lerp(min, max, t);
				yield return null;
			}
		}
		
		audio.volume = max;

		// After a fade-out that carries a new clip, a fresh fade-in from zero starts; without
		// fading, the volume jumps to maxVolume. Either way the new clip is assigned and started
		// if silent.
		if (clip != null) {
			if (!fadeIn && !dontFadeInNew) {
				StartCoroutine(Fade(true, null));
			} else {
				audio.volume = maxVolume;
			}
			audio.clip = clip;
			if (!audio.isPlaying) {
				audio.Play();
			}
		}
	}

	public static void PlayQueued(AudioClip[] clips) {
		instance.StopAllCoroutines();
		instance.StartCoroutine(instance.PlayQueue(clips));
	}

	private IEnumerator PlayQueue(AudioClip[] clips) {
		// Speed 2 makes this fade-out last about 0.25 seconds, inside the 0.5 second wait that
		// follows.
		StartCoroutine(Fade(false, null, 2f));
		
		yield return new WaitForSeconds(0.5f);
		
		audio.volume = maxVolume;
		for (int i=0;i<clips.Length;i++) {
			audio.clip = clips[i];
			audio.Play();
			yield return new WaitForSeconds(clips[i].length);
		}
	}

	public static void Stop() {
		instance.current = null;
		instance.StartCoroutine(instance.Fade(false, null, 0.5f));
	}
	
	public static void Play(AudioClip clip, bool loop = true, bool fade = true) {
		if (clip != instance.current) {
			instance.StopAllCoroutines();
			instance.audio.loop = loop;
			if (fade) {
				instance.StartCoroutine(instance.Fade(instance.current == null, clip));
			} else {
				instance.StartCoroutine(instance.Fade(instance.current == null, clip, 1, true));
			}
			instance.current = clip;
		}
	}
	
	public static bool isEnabled
	{
	    get
	    {
	        return instance.audio.enabled;
	    }
	    set
	    {
	        instance.audio.enabled = value;
	    }
	}

	public static bool muted {
		set {
			instance.audio.volume = value ? 0 : instance.maxVolume;
		}
	}
}
