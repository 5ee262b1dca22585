// Stand-in for the Google Play Games plug-in: keeps the achievements and scores reported to it on this machine and sends nothing.
using System.Collections.Generic;
using UnityEngine;

namespace GooglePlayGames
{
	public class PlayGamesPlatform
	{
		public static readonly PlayGamesPlatform Instance = new PlayGamesPlatform();

		public readonly Dictionary<string, double> achievementProgress = new Dictionary<string, double>();
		public readonly Dictionary<string, int> achievementSteps = new Dictionary<string, int>();
		public readonly Dictionary<string, long> bestScores = new Dictionary<string, long>();

		public void ReportProgress(string achievementId, double progress)
		{
			achievementProgress[achievementId] = progress;
		}

		public void IncrementAchievement(string achievementId, int steps)
		{
			int current;
			achievementSteps.TryGetValue(achievementId, out current);
			achievementSteps[achievementId] = current + steps;
		}

		public void ReportScore(long score, string leaderboardId)
		{
			long best;
			if (!bestScores.TryGetValue(leaderboardId, out best) || score > best)
			{
				bestScores[leaderboardId] = score;
			}
		}

		/// <summary>
		/// This stub only logs each board's best score, unlike Google Play Games, which opens the
		/// leaderboard screen.
		/// </summary>
		public void ShowLeaderboardUI()
		{
			foreach (KeyValuePair<string, long> board in bestScores)
			{
				Debug.Log("Leaderboard " + board.Key + ": " + board.Value);
			}
		}
	}
}
