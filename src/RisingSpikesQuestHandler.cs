/*
 * Quest handler whose start, update and completion hooks all do nothing.
 */
using UnityEngine;

public class RisingSpikesQuestHandler : EpicQuestHandler
{
	protected override void OnQuestCompleted () {}
	protected override void OnStart () {}
	public override void OnUpdate () {}
}
