/*
 * Holds a character's timed states. It removes states once they expire and multiplies stat
 * modifiers together. A changed flag records any addition, removal or expiry until Update reports
 * it.
 */
using System.Collections.Generic;

public class CharacterStates
{
	private List<CharacterState> states = new List<CharacterState>();
	public bool changed;

	public T Add<T>(float duration) where T : CharacterState, new()
	{
		T state = new T();
		state.duration = duration;
		state.owner = this;
		states.Add(state);
		changed = true;
		return state;
	}

	public void RemoveState(CharacterState state)
	{
		if(states.Remove(state))
		{
			changed = true;
		}
	}

	/// <summary>
	/// Modifiers on the same stat multiply. For example, states of 1.5 and 0.5 give 0.75, and with
	/// no matching state the result is 1.
	/// </summary>
	public float GetModifier(string stat)
	{
		float modifier = 1f;
		foreach(CharacterState state in states)
		{
			StatModifierState statModifier = state as StatModifierState;
			if(statModifier != null && statModifier.stat == stat)
			{
				modifier *= statModifier.modifier;
			}
		}
		return modifier;
	}

	/// <summary>
	/// Returns whether any state was added, removed or expired since the last call, then clears the
	/// flag. GameCharacter recaches its stats when this is true.
	/// </summary>
	public bool Update(float deltaTime)
	{
		// Walking the list backwards lets RemoveAt remove a state without skipping the one after
		// it.
		for(int i = states.Count - 1; i >= 0; i--)
		{
			states[i].timeElapsed += deltaTime;
			if(states[i].expired)
			{
				states.RemoveAt(i);
				changed = true;
			}
		}
		bool result = changed;
		changed = false;
		return result;
	}
}
