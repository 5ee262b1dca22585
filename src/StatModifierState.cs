/// <summary>
/// Character state that names a stat and a modifier, which defaults to 1. Every set marks the owner
/// as changed, even when the value is the same.
/// </summary>
public class StatModifierState : CharacterState
{
	private string _stat;
	private float _modifier = 1f;

	public string stat
	{
		get { return _stat; }
		set { _stat = value; owner.changed = true; }
	}

	public float modifier
	{
		get { return _modifier; }
		set { _modifier = value; owner.changed = true; }
	}
}
