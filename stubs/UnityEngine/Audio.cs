// Stand-in for Unity's audio: clips know their length, sources track playback from Time.time and play nothing.
namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		[SerializeField] int m_Samples;
		[SerializeField] int m_Frequency;

		public float length { get { return m_Frequency > 0 ? (float)m_Samples / m_Frequency : 0f; } }

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			return new AudioClip { name = name, m_Samples = lengthSamples, m_Frequency = frequency };
		}
	}

	public sealed class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;
		public bool mute;
		public bool playOnAwake = true;
		bool playing;
		float startedAt;
		float startTime;
		float oneShotsEnd;

		float Elapsed
		{
			get { return startTime + Mathf.Max(0f, Time.time - startedAt) * pitch; }
		}

		public float time
		{
			get
			{
				if (!playing || clip == null)
					return startTime;
				float t = Elapsed;
				return loop ? Mathf.Repeat(t, clip.length) : Mathf.Min(t, clip.length);
			}
			set
			{
				startTime = value;
				startedAt = Mathf.Max(startedAt, Time.time);
			}
		}

		public bool isPlaying
		{
			get { return Time.time < oneShotsEnd || (playing && clip != null && (loop || Elapsed < clip.length)); }
		}

		public void Play()
		{
			PlayDelayed(0f);
		}

		public void PlayDelayed(float delay)
		{
			playing = true;
			startTime = 0f;
			startedAt = Time.time + delay;
		}

		public void Stop()
		{
			playing = false;
			startTime = 0f;
			oneShotsEnd = 0f;
		}

		public void Pause()
		{
			startTime = time;
			playing = false;
		}

		public void PlayOneShot(AudioClip clip)
		{
			PlayOneShot(clip, 1f);
		}

		/// <summary>
		/// The volume scale is ignored and no sound is made, where Unity plays the clip scaled by
		/// it; here the shot only extends isPlaying.
		/// </summary>
		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
			if (clip != null)
				oneShotsEnd = Mathf.Max(oneShotsEnd, Time.time + clip.length / pitch);
		}
	}

	public sealed class AudioListener : Behaviour
	{
		public static float volume = 1f;
		public static bool pause;
	}
}
