// Stand-in for Steamworks.NET (Steam cannot be had here): an in-memory leaderboard and stats store for one local user; answers arrive through CallResult on a later frame.
using System;
using System.Collections.Generic;

namespace Steamworks
{
    public struct CSteamID
    {
        public ulong m_SteamID;

        public CSteamID(ulong id) { m_SteamID = id; }
    }

    public struct SteamAPICall_t { internal ulong m_SteamAPICall; }

    public struct SteamLeaderboard_t { internal ulong m_SteamLeaderboard; }

    public struct SteamLeaderboardEntries_t { internal ulong m_SteamLeaderboardEntries; }

    public enum ELeaderboardDataRequest
    {
        k_ELeaderboardDataRequestGlobal = 0,
        k_ELeaderboardDataRequestGlobalAroundUser = 1,
        k_ELeaderboardDataRequestFriends = 2,
    }

    public enum ELeaderboardDisplayType { k_ELeaderboardDisplayTypeNumeric = 1 }

    public enum ELeaderboardSortMethod { k_ELeaderboardSortMethodDescending = 2 }

    public enum ELeaderboardUploadScoreMethod { k_ELeaderboardUploadScoreMethodKeepBest = 1 }

    public struct LeaderboardEntry_t
    {
        public CSteamID m_steamIDUser;
        public int m_nGlobalRank;
        public int m_nScore;
    }

    public struct LeaderboardFindResult_t
    {
        public SteamLeaderboard_t m_hSteamLeaderboard;
        public byte m_bLeaderboardFound;
    }

    public struct LeaderboardScoresDownloaded_t
    {
        public SteamLeaderboardEntries_t m_hSteamLeaderboardEntries;
    }

    public struct LeaderboardScoreUploaded_t { }

    public sealed class CallResult<T>
    {
        public delegate void APIDispatchDelegate(T param, bool bIOFailure);

        object m_Pending;

        // Like Steam, an unknown or invalid handle is never answered; any earlier pending answer is dropped either way.
        public void Set(SteamAPICall_t hAPICall, APIDispatchDelegate func)
        {
            m_Pending = null;
            if (!SteamUserStats.TakeResult(hAPICall, out object found) || !(found is T result)) return;
            object token = new object();
            m_Pending = token;
            UnityEngine.EngineHost.later.Add(() =>
            {
                if (m_Pending != token) return;
                m_Pending = null;
                func(result, false);
            });
        }
    }

    public static class SteamUser
    {
        /// <summary>
        /// Always the same fixed ID here; Steam returns the logged-in user's ID.
        /// </summary>
        public static CSteamID GetSteamID() { return new CSteamID(76561197960265729UL); }
    }

    public static class SteamFriends
    {
        // The local user is the only one on any board.
        public static string GetFriendPersonaName(CSteamID steamIDFriend)
        {
            // The argument is ignored and the OS user name is returned; Steam gives the given
            // friend's persona name.
            string name = Environment.UserName;
            return string.IsNullOrEmpty(name) ? "Player" : name;
        }
    }

    public static class SteamUserStats
    {
        // Handles of all kinds come from one counter that Clear does not reset, so stale handles never alias new ones.
        static ulong s_NextHandle = 1;
        static readonly Dictionary<ulong, object> s_Results = new Dictionary<ulong, object>();
        static readonly Dictionary<string, ulong> s_BoardIds = new Dictionary<string, ulong>();
        // The local user's score on each board, once uploaded: the one entry a board holds.
        static readonly Dictionary<ulong, int?> s_Boards = new Dictionary<ulong, int?>();
        // The user's score in each download that lists it.
        static readonly Dictionary<ulong, int> s_Downloads = new Dictionary<ulong, int>();
        static readonly Dictionary<string, int> s_Stats = new Dictionary<string, int>();

        internal static void Clear()
        {
            s_Results.Clear();
            s_BoardIds.Clear();
            s_Boards.Clear();
            s_Downloads.Clear();
            s_Stats.Clear();
        }

        internal static bool TakeResult(SteamAPICall_t call, out object result)
        {
            if (!s_Results.TryGetValue(call.m_SteamAPICall, out result)) return false;
            s_Results.Remove(call.m_SteamAPICall);
            return true;
        }

        static SteamAPICall_t NewCall(object result)
        {
            ulong handle = s_NextHandle++;
            s_Results[handle] = result;
            return new SteamAPICall_t { m_SteamAPICall = handle };
        }

        public static SteamAPICall_t FindOrCreateLeaderboard(string pchLeaderboardName, ELeaderboardSortMethod eLeaderboardSortMethod, ELeaderboardDisplayType eLeaderboardDisplayType)
        {
            var result = new LeaderboardFindResult_t();
            if (!string.IsNullOrEmpty(pchLeaderboardName))
            {
                if (!s_BoardIds.TryGetValue(pchLeaderboardName, out ulong id))
                {
                    id = s_NextHandle++;
                    s_BoardIds[pchLeaderboardName] = id;
                    s_Boards[id] = null;
                }
                result.m_hSteamLeaderboard = new SteamLeaderboard_t { m_SteamLeaderboard = id };
                result.m_bLeaderboardFound = 1;
            }
            return NewCall(result);
        }

        // Global: ranks nRangeStart..nRangeEnd (1-based, inclusive). GlobalAroundUser: offsets from the user's own rank.
        // Friends: the range is not used. The user's entry is rank 1, offset 0, and the user is the only friend.
        public static SteamAPICall_t DownloadLeaderboardEntries(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardDataRequest eLeaderboardDataRequest, int nRangeStart, int nRangeEnd)
        {
            int own = eLeaderboardDataRequest == ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal ? 1 : 0;
            ulong entriesId = s_NextHandle++;
            if (s_Boards.TryGetValue(hSteamLeaderboard.m_SteamLeaderboard, out int? score) && score is object &&
                (eLeaderboardDataRequest == ELeaderboardDataRequest.k_ELeaderboardDataRequestFriends || nRangeStart <= own && own <= nRangeEnd))
                s_Downloads[entriesId] = score.Value;
            return NewCall(new LeaderboardScoresDownloaded_t
            {
                m_hSteamLeaderboardEntries = new SteamLeaderboardEntries_t { m_SteamLeaderboardEntries = entriesId },
            });
        }

        /// <summary>
        /// pDetails and cDetailsMax are ignored here; Steam copies the entry's details into
        /// pDetails.
        /// </summary>
        public static bool GetDownloadedLeaderboardEntry(SteamLeaderboardEntries_t hSteamLeaderboardEntries, int index, out LeaderboardEntry_t pLeaderboardEntry, int[] pDetails, int cDetailsMax)
        {
            pLeaderboardEntry = default;
            if (index != 0 || !s_Downloads.TryGetValue(hSteamLeaderboardEntries.m_SteamLeaderboardEntries, out int score)) return false;
            pLeaderboardEntry = new LeaderboardEntry_t { m_steamIDUser = SteamUser.GetSteamID(), m_nGlobalRank = 1, m_nScore = score };
            return true;
        }

        // Method 2 (Steam's ForceUpdate) replaces the user's score; anything else keeps the best (highest) one.
        public static SteamAPICall_t UploadLeaderboardScore(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardUploadScoreMethod eLeaderboardUploadScoreMethod, int nScore, int[] pScoreDetails, int cScoreDetailsCount)
        {
            if (s_Boards.TryGetValue(hSteamLeaderboard.m_SteamLeaderboard, out int? old) &&
                (old is null || (int)eLeaderboardUploadScoreMethod == 2 || nScore > old))
                s_Boards[hSteamLeaderboard.m_SteamLeaderboard] = nScore;
            return NewCall(new LeaderboardScoreUploaded_t());
        }

        public static bool GetStat(string pchName, out int pData)
        {
            return s_Stats.TryGetValue(pchName, out pData);
        }

        /// <summary>
        /// Any name is accepted here; Steam returns false for a stat not defined for the app.
        /// </summary>
        public static bool SetStat(string pchName, int nData)
        {
            s_Stats[pchName] = nData;
            return true;
        }

        /// <summary>
        /// Nothing is sent here; Steam uploads the changed stats.
        /// </summary>
        public static bool StoreStats() { return true; }
    }
}
