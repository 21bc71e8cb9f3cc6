// Stand-in for the Play Games sign-in service: the local user signs in when asked; scores,
// achievements and the two UIs print what they would send or show, and answer success.
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
	public class PlayGamesPlatform : ISocialPlatform
	{
		class LocalUser : ILocalUser
		{
			public bool authenticated { get; set; }
			public void Authenticate(Action<bool> callback)
			{
				authenticated = true;
				Console.WriteLine("[play games] signed in");
				callback(true);
			}
		}

		readonly LocalUser user = new LocalUser();
		public ILocalUser localUser => user;

		public static void Activate() => Social.Active = new PlayGamesPlatform();

		public void SignOut()
		{
			user.authenticated = false;
			Console.WriteLine("[play games] signed out");
		}

		public void ReportScore(long score, string board, Action<bool> callback)
		{
			Console.WriteLine($"[play games] score {score} to {board}");
			callback(true);
		}

		public void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			Console.WriteLine($"[play games] achievement {achievementID} at {progress}");
			callback(true);
		}

		public void ShowAchievementsUI() => Console.WriteLine("[play games] achievements UI");
		public void ShowLeaderboardUI() => Console.WriteLine("[play games] leaderboard UI");
	}
}
