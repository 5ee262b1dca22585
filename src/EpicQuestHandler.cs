/*
 * Base for quest logic created by EpicQuest. Create stores the quest and marks it active before
 * OnStart runs, and QuestCompleted clears the flag before OnQuestCompleted runs.
 */
using UnityEngine;

public abstract class EpicQuestHandler : ScriptableObject
{

	protected EpicQuest myQuest;
	/// <summary>
	/// Event hooks do nothing unless overridden.
	/// </summary>
	public virtual void OnCharacterEnteredTriggerTile (GameCharacter character, TriggerTile tile)
	{}
	public virtual void OnEnemyKilled (GameCharacter enemy)
	{}
	public void Create (EpicQuest quest)
	{
		myQuest = quest;
		questActive = true;
		OnStart();
	}
	
	protected bool questActive;
	public bool isQuestActive
	{
		get
		{
			return questActive;
		}
	}
	
	public void QuestCompleted ()
	{
		questActive = false;
		OnQuestCompleted();
	}

	protected abstract void OnQuestCompleted ();
	protected abstract void OnStart ();
	public abstract void OnUpdate ();
}
