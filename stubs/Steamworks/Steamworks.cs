// Stand-in for Steamworks.NET (Steam cannot be had here): an in-memory leaderboard and stats store for one local user; answers arrive through CallResult on a later frame.
using System;
using System.Collections.Generic;
using System.Linq;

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

        APIDispatchDelegate m_Func;
        object m_Pending;

        public CallResult(APIDispatchDelegate func = null) { m_Func = func; }

        // Like Steam, an unknown or invalid handle is never answered; any earlier pending answer is dropped either way.
        public void Set(SteamAPICall_t hAPICall, APIDispatchDelegate func = null)
        {
            if (func != null) m_Func = func;
            m_Pending = null;
            if (!SteamUserStats.TakeResult(hAPICall, out object found) || !(found is T)) return;
            T result = (T)found;
            APIDispatchDelegate handler = m_Func;
            object token = new object();
            m_Pending = token;
            UnityEngine.EngineHost.Later(() =>
            {
                if (m_Pending != token) return;
                m_Pending = null;
                if (handler != null) handler(result, false);
            });
        }
    }

    public static class SteamUser
    {
        internal const ulong LocalId = 76561197960265729UL;

        public static CSteamID GetSteamID() { return new CSteamID(LocalId); }
    }

    public static class SteamFriends
    {
        public static string GetFriendPersonaName(CSteamID steamIDFriend)
        {
            if (steamIDFriend.m_SteamID != SteamUser.LocalId) return "User " + steamIDFriend.m_SteamID;
            string name = Environment.UserName;
            return string.IsNullOrEmpty(name) ? "Player" : name;
        }
    }

    public static class SteamUserStats
    {
        sealed class Row
        {
            internal ulong user;
            internal int score;
        }

        // Handles of all kinds come from one counter that Clear does not reset, so stale handles never alias new ones.
        static ulong s_NextHandle = 1;
        static readonly Dictionary<ulong, object> s_Results = new Dictionary<ulong, object>();
        static readonly Dictionary<string, ulong> s_BoardIds = new Dictionary<string, ulong>();
        static readonly Dictionary<ulong, List<Row>> s_Boards = new Dictionary<ulong, List<Row>>();
        static readonly Dictionary<ulong, LeaderboardEntry_t[]> s_Downloads = new Dictionary<ulong, LeaderboardEntry_t[]>();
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
                    s_Boards[id] = new List<Row>();
                }
                result.m_hSteamLeaderboard = new SteamLeaderboard_t { m_SteamLeaderboard = id };
                result.m_bLeaderboardFound = 1;
            }
            return NewCall(result);
        }

        // Global: ranks nRangeStart..nRangeEnd (1-based, inclusive). GlobalAroundUser: offsets from the user's own rank.
        public static SteamAPICall_t DownloadLeaderboardEntries(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardDataRequest eLeaderboardDataRequest, int nRangeStart, int nRangeEnd)
        {
            var found = new List<LeaderboardEntry_t>();
            if (s_Boards.TryGetValue(hSteamLeaderboard.m_SteamLeaderboard, out List<Row> rows))
            {
                long first = nRangeStart, last = nRangeEnd;
                if (eLeaderboardDataRequest == ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser)
                {
                    int own = rows.FindIndex(r => r.user == SteamUser.LocalId) + 1;
                    if (own == 0) last = first - 1;
                    first += own;
                    last += own;
                }
                else if (eLeaderboardDataRequest != ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal)
                {
                    last = first - 1;
                }
                for (long rank = Math.Max(first, 1); rank <= Math.Min(last, rows.Count); rank++)
                {
                    Row row = rows[(int)rank - 1];
                    found.Add(new LeaderboardEntry_t { m_steamIDUser = new CSteamID(row.user), m_nGlobalRank = (int)rank, m_nScore = row.score });
                }
            }
            ulong entriesId = s_NextHandle++;
            s_Downloads[entriesId] = found.ToArray();
            return NewCall(new LeaderboardScoresDownloaded_t
            {
                m_hSteamLeaderboardEntries = new SteamLeaderboardEntries_t { m_SteamLeaderboardEntries = entriesId },
            });
        }

        public static bool GetDownloadedLeaderboardEntry(SteamLeaderboardEntries_t hSteamLeaderboardEntries, int index, out LeaderboardEntry_t pLeaderboardEntry, int[] pDetails, int cDetailsMax)
        {
            pLeaderboardEntry = default;
            if (!s_Downloads.TryGetValue(hSteamLeaderboardEntries.m_SteamLeaderboardEntries, out var entries) || index < 0 || index >= entries.Length) return false;
            pLeaderboardEntry = entries[index];
            return true;
        }

        // Method 2 (Steam's ForceUpdate) replaces the user's score; anything else keeps the best (highest) one.
        public static SteamAPICall_t UploadLeaderboardScore(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardUploadScoreMethod eLeaderboardUploadScoreMethod, int nScore, int[] pScoreDetails, int cScoreDetailsCount)
        {
            if (s_Boards.TryGetValue(hSteamLeaderboard.m_SteamLeaderboard, out List<Row> rows))
            {
                int old = rows.FindIndex(r => r.user == SteamUser.LocalId);
                if (old < 0 || (int)eLeaderboardUploadScoreMethod == 2 || nScore > rows[old].score)
                {
                    if (old >= 0) rows.RemoveAt(old);
                    rows.Add(new Row { user = SteamUser.LocalId, score = nScore });
                    List<Row> sorted = rows.OrderByDescending(r => r.score).ToList();
                    rows.Clear();
                    rows.AddRange(sorted);
                }
            }
            return NewCall(new LeaderboardScoreUploaded_t());
        }

        public static bool GetStat(string pchName, out int pData)
        {
            pData = 0;
            return pchName != null && s_Stats.TryGetValue(pchName, out pData);
        }

        public static bool SetStat(string pchName, int nData)
        {
            if (pchName == null) return false;
            s_Stats[pchName] = nData;
            return true;
        }

        public static bool StoreStats() { return true; }
    }
}
