// Stand-in for Unity's legacy animation: named states whose time runs from Time.time since they were played; nothing is posed.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum WrapMode
	{
		Default = 0,
		Once = 1,
		Clamp = 1,
		Loop = 2,
		PingPong = 4,
		ClampForever = 8
	}

	public enum PlayMode
	{
		StopSameLayer = 0,
		StopAll = 4
	}

	public enum QueueMode
	{
		CompleteOthers = 0,
		PlayNow = 2
	}

	public sealed class AnimationClip : Object
	{
		[SerializeField] internal float m_Length;
		public WrapMode wrapMode;

		public float length { get { return m_Length; } }
	}

	[Serializable]
	public sealed class AnimationState
	{
		public string name;
		public float length = 1f;
		public WrapMode wrapMode;
		public int layer;
		public float weight;
		[SerializeField] float m_Speed = 1f;
		[SerializeField] AnimationClip m_Clip;
		[SerializeField] List<Transform> mixingTransforms = new List<Transform>();
		bool playing;
		float startedAt;
		float startTime;

		public AnimationClip clip
		{
			get
			{
				if (m_Clip == null)
					m_Clip = new AnimationClip { name = name, m_Length = length, wrapMode = wrapMode };
				return m_Clip;
			}
			internal set { m_Clip = value; }
		}

		public bool enabled
		{
			get { return playing; }
			set
			{
				if (value == playing)
					return;
				startTime = time;
				startedAt = Time.time;
				playing = value;
			}
		}

		public float speed
		{
			get { return m_Speed; }
			set
			{
				startTime = time;
				startedAt = Time.time;
				m_Speed = value;
			}
		}

		public float time
		{
			get { return playing ? startTime + Mathf.Max(0f, Time.time - startedAt) * m_Speed : startTime; }
			set
			{
				startTime = value;
				startedAt = Mathf.Max(startedAt, Time.time);
			}
		}

		public float normalizedTime
		{
			get { return length > 0f ? time / length : 0f; }
			set { time = value * length; }
		}

		public void AddMixingTransform(Transform mix)
		{
			AddMixingTransform(mix, true);
		}

		/// <summary>
		/// The recursive flag is ignored and no transform is ever posed here; in Unity a recursive
		/// mixing transform also takes in its children.
		/// </summary>
		public void AddMixingTransform(Transform mix, bool recursive)
		{
			mixingTransforms.Add(mix);
		}

		internal void Start(float at)
		{
			playing = true;
			startTime = 0f;
			startedAt = at;
			weight = 1f;
		}

		internal void Halt()
		{
			playing = false;
			startTime = 0f;
		}
	}

	public sealed class Animation : Behaviour, IEnumerable
	{
		[SerializeField] AnimationClip m_Animation;
		[SerializeField] List<AnimationState> states = new List<AnimationState>();
		public bool playAutomatically = true;
		public WrapMode wrapMode;

		public AnimationClip clip
		{
			get { return m_Animation != null ? m_Animation : states.Count > 0 ? states[0].clip : null; }
			set { m_Animation = value; }
		}

		public AnimationState this[string name]
		{
			get { return states.Find(s => s.name == name); }
		}

		public IEnumerator GetEnumerator()
		{
			return states.ToArray().GetEnumerator();
		}

		public AnimationClip GetClip(string name)
		{
			AnimationState s = this[name];
			return s != null ? s.clip : null;
		}

		public void AddClip(AnimationClip clip, string newName)
		{
			AnimationState s = this[newName];
			if (s == null)
				states.Add(s = new AnimationState { name = newName });
			s.clip = clip;
			s.length = clip.length;
			s.wrapMode = clip.wrapMode;
		}

		AnimationState State(string name)
		{
			AnimationState s = this[name];
			if (s == null)
				states.Add(s = new AnimationState { name = name });
			return s;
		}

		bool Running(AnimationState s)
		{
			if (!s.enabled)
				return false;
			WrapMode mode = s.wrapMode != WrapMode.Default ? s.wrapMode : wrapMode;
			return mode == WrapMode.Loop || mode == WrapMode.PingPong || mode == WrapMode.ClampForever || s.time < s.length;
		}

		public bool isPlaying
		{
			get { return states.Exists(Running); }
		}

		public bool IsPlaying(string name)
		{
			AnimationState s = this[name];
			return s != null && Running(s);
		}

		public bool Play()
		{
			return Play(PlayMode.StopSameLayer);
		}

		public bool Play(PlayMode mode)
		{
			AnimationClip c = clip;
			if (c == null)
				return false;
			if (this[c.name] == null)
				AddClip(c, c.name);
			return Play(c.name, mode);
		}

		public bool Play(string animation)
		{
			return Play(animation, PlayMode.StopSameLayer);
		}

		/// <summary>
		/// An unknown name gets a new empty state and the call returns true, where Unity logs an
		/// error and returns false.
		/// </summary>
		public bool Play(string animation, PlayMode mode)
		{
			AnimationState s = State(animation);
			foreach (AnimationState other in states)
				if (other != s && (mode == PlayMode.StopAll || other.layer == s.layer))
					other.Halt();
			if (!Running(s))
				s.Start(Time.time);
			return true;
		}

		public void CrossFade(string animation)
		{
			Play(animation, PlayMode.StopSameLayer);
		}

		/// <summary>
		/// The fade length is ignored and the switch is instant, whereas Unity blends the state
		/// weights over that many seconds.
		/// </summary>
		public void CrossFade(string animation, float fadeLength)
		{
			Play(animation, PlayMode.StopSameLayer);
		}

		public void CrossFade(string animation, float fadeLength, PlayMode mode)
		{
			Play(animation, mode);
		}

		public AnimationState PlayQueued(string animation)
		{
			return PlayQueued(animation, QueueMode.CompleteOthers, PlayMode.StopSameLayer);
		}

		public AnimationState PlayQueued(string animation, QueueMode queue)
		{
			return PlayQueued(animation, queue, PlayMode.StopSameLayer);
		}

		/// <summary>
		/// The named state itself is started, at a later time when queued; Unity instead plays a
		/// clone of the state.
		/// </summary>
		public AnimationState PlayQueued(string animation, QueueMode queue, PlayMode mode)
		{
			AnimationState s = State(animation);
			float at = Time.time;
			if (queue == QueueMode.CompleteOthers)
				foreach (AnimationState other in states)
					if (other != s && Running(other) && other.speed > 0f && (mode == PlayMode.StopAll || other.layer == s.layer))
						at = Mathf.Max(at, Time.time + (other.length - other.time) / other.speed);
			s.Start(at);
			return s;
		}

		public void Stop()
		{
			foreach (AnimationState s in states)
				s.Halt();
		}

		public void Stop(string name)
		{
			AnimationState s = this[name];
			if (s != null)
				s.Halt();
		}

		public void Rewind()
		{
			foreach (AnimationState s in states)
				s.time = 0f;
		}

		public void Rewind(string name)
		{
			AnimationState s = this[name];
			if (s != null)
				s.time = 0f;
		}
	}
}
