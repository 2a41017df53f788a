// Stand-in for the sign-in and leaderboard plug-in (GooglePlayGames, UnityEngine.SocialPlatforms, UnityEngine.Social): signs a local player in and keeps each board's best score.
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void ReportScore(long score, string board, Action<bool> callback);
    }
}

namespace UnityEngine
{
    public static class Social
    {
        private static ISocialPlatform active;

        public static ISocialPlatform Active
        {
            // Null until a platform is assigned, for example by Activate. In Unity this getter
            // falls back to a default local platform.
            get { return active; }
            set { active = value; }
        }
    }
}

namespace GooglePlayGames.BasicApi
{
    public class PlayGamesClientConfiguration
    {
        private PlayGamesClientConfiguration()
        {
        }

        public class Builder
        {
            public PlayGamesClientConfiguration Build()
            {
                return new PlayGamesClientConfiguration();
            }
        }
    }
}

namespace GooglePlayGames
{
    using GooglePlayGames.BasicApi;
    using UnityEngine;

    public class PlayGamesLocalUser : ILocalUser
    {
        public bool authenticated { get; private set; }

        public void Authenticate(Action<bool> callback)
        {
            // Sign-in always succeeds at once, with the callback run before Authenticate returns.
            // The real service signs in asynchronously and can fail.
            authenticated = true;
            callback(true);
        }
    }

    public class PlayGamesPlatform : ISocialPlatform
    {
        private static PlayGamesPlatform instance;

        private PlayGamesLocalUser user = new PlayGamesLocalUser();
        private Dictionary<string, long> bestScores = new Dictionary<string, long>();

        public static bool DebugLogEnabled { get; set; }

        public static PlayGamesPlatform Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new PlayGamesPlatform();
                }
                return instance;
            }
        }

        public ILocalUser localUser
        {
            get { return user; }
        }

        public static void InitializeInstance(PlayGamesClientConfiguration configuration)
        {
            if (instance == null)
            {
                instance = new PlayGamesPlatform();
            }
        }

        public static PlayGamesPlatform Activate()
        {
            Social.Active = Instance;
            return Instance;
        }

        public void ReportScore(long score, string board, Action<bool> callback)
        {
            long best;
            // A higher score always counts as better here, whatever order the board has on the
            // real service.
            if (!bestScores.TryGetValue(board, out best) || score > best)
            {
                bestScores[board] = score;
            }
            callback(true);
        }

        /// <summary>
        /// No leaderboard UI opens. This only logs the board's best score, or "no score".
        /// </summary>
        public void ShowLeaderboardUI(string board)
        {
            long best;
            if (bestScores.TryGetValue(board, out best))
            {
                Debug.Log("Leaderboard " + board + ": best score " + best);
            }
            else
            {
                Debug.Log("Leaderboard " + board + ": no score");
            }
        }
    }
}
