/// <summary>
/// Character events; EffectSequencer phases are chosen by matching one of these.
/// </summary>
public enum CharacterEvent
{
	OnDie,
	Attack,
	Attack1,
	Disappear,
	Reappear,
	BeginSpawning
}
