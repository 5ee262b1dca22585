/*
 * Base for level rooms. Each instance registers itself as currentRoom in Awake, so the most
 * recently awakened level is the one returned.
 */
using UnityEngine;

public abstract class EpicLevel : MonoBehaviour
{
	static EpicLevel _epicLevelInstance;
	public static EpicLevel currentRoom
	{
		get
		{
			return _epicLevelInstance;
		}
	}
	
	void Awake ()
	{
		_epicLevelInstance = this;
		// Subclasses hook in through OnAwake; declaring their own Awake would hide the
		// registration.
		OnAwake();
	}
	
	protected virtual void OnAwake ()
	{
	}
	
	public bool enableCollection;
	public float cameraMultiplier = 0.5f;
	public Vector3 cameraMidPoint = Vector3.zero;
	public abstract Color ambientColor { get; }
	public AudioClip music;
	public bool dontFadeInMusic;
	protected void PlayMusic ()
	{
		MusicPlayer.Play(music, true, !dontFadeInMusic);
	}
	
	public abstract void Save();
}
