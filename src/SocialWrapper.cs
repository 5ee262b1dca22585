/*
 * Reports achievements and scores to Google Play Games and records completion and step counts in
 * PlayerPrefs, so each achievement is reported and shown in the UI once.
 */
using GooglePlayGames;
using UnityEngine;

public static class SocialWrapper
{
	public static void CompleteAchivement(string id)
	{
		if (IsAchievementCompleted(id))
		{
			return;
		}
		// Completion is recorded locally before reporting, so the check above stops any later call
		// whatever the report's outcome.
		PlayerPrefs.SetInt("achievement_" + id, 1);
		PlayGamesPlatform.Instance.ReportProgress(id, 100.0);
		if (UIBase.instance != null)
		{
			UIBase.instance.ShowAchievement(Achievements.GetName(id), Achievements.GetIcon(id), Achievements.GetPoints(id));
		}
	}

	public static void AdvanceAchievement(string id, int steps = 1)
	{
		if (IsAchievementCompleted(id))
		{
			return;
		}
		int progress = PlayerPrefs.GetInt("achievementSteps_" + id, 0) + steps;
		PlayerPrefs.SetInt("achievementSteps_" + id, progress);
		PlayGamesPlatform.Instance.IncrementAchievement(id, steps);
		// If an achievement needs 10 steps and 9 are stored, advancing by 1 stores 10 and
		// completes it.
		if (progress >= Achievements.GetSteps(id))
		{
			CompleteAchivement(id);
		}
	}

	public static bool IsAchievementCompleted(string id)
	{
		return PlayerPrefs.GetInt("achievement_" + id, 0) == 1;
	}

	public static void ReportScore(long score, string leaderboardId)
	{
		PlayGamesPlatform.Instance.ReportScore(score, leaderboardId);
	}

	public static void ShowLeaderboards()
	{
		// Android opens the Play Games leaderboard screen; other platforms fall back to the UI's
		// achievements view.
		if (Application.platform == RuntimePlatform.Android)
		{
			PlayGamesPlatform.Instance.ShowLeaderboardUI();
		}
		else if (UIBase.instance != null)
		{
			UIBase.instance.ShowAchievementsUI();
		}
	}
}
