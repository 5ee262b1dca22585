/*
 * Targetable table that switches itself off at start; confirming it shows the leaderboards through
 * SocialWrapper.
 */
using UnityEngine;
using GooglePlayGames;

public class SocialTable : EpicTargetableEntity
{
	protected override void OnStart ()
	{
		base.OnStart ();
		Disable();
		enabled = false;
	}
	
	protected override void Confirmed ()
	{
		Debug.Log ("Leaderboards!");

		SocialWrapper.ShowLeaderboards();
	}
}
