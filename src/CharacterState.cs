/// <summary>
/// A timed state; it expires once its elapsed time reaches its duration.
/// </summary>
public class CharacterState
{
	public float duration;
	public float timeElapsed;
	public CharacterStates owner;

	public bool expired
	{
		get { return timeElapsed >= duration; }
	}
}
