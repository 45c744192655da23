/*
 * Keeps a static roster of players keyed by network player id, together with each player's
 * profile, per-team match counters and match stats. Add inserts or replaces an entry and records
 * the local player's id. GetLocal, GetAllExceptLocal and the default sample of CompareTeams all
 * read that recorded id, so the local player must be added before they are used. Per-team counters
 * are indexed by online.currentTeam, so that byte must stay within 0..2. CompareTeams returns
 * false in deathmatch on both client and server, so players only count as teammates in team modes.
 * Colors turns fixed hex strings into cached Unity colors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MongoDB.Bson;
using UnityEngine;
using uLink;
using Tanktastic;
using Debug = UnityEngine.Debug;

public class Player
{
    /// <summary>
    /// Key of the local entry in players. It is set only by Add and stays 0 until a player flagged
    /// local is added.
    /// </summary>
    private static int localPlayerID;
    /// <summary>
    /// Sixty strictly increasing thresholds, index 0 through 59. The trailing labels mark the
    /// index.
    /// </summary>
    public static readonly int[] ranks = new int[]
    {
        0,      //0
        150,    //1
        600,    //2
        1400,   //3
        2900,   //4
        5100,   //5
        8300,   //6
        12700,  //7
        18400,  //8
        25500,  //9
        34200,  //10
        44500,  //11
        56700,  //12
        70800,  //13
        87000,  //14
        105000, //15
        126300, //16
        150000, //17
        180000, //18
        212000, //19
        251000, //20
        300000,
        350000,
        400000,
        470000,
        550000,
        630000,
        720000,
        825000,
        940000,
        1060000, //30
        1200000,
        1350000,
        1500000,
        1700000,
        1870000,
        2070000,
        2300000,
        2540000,
        2800000,
        3070000,
        3360000,
        3680000,
        4020000,
        4400000,
        4760000,
        5200000,
        5670000,
        6200000,
        6800000,
        7400000,
        8000000,
        8700000,
        9500000,
        10200000,
        11000000,
        12000000,
        13000000,
        14000000,
        15000000,
    };

    /// <summary>
    /// Sixty unsigned amounts, the same length as ranks. The trailing labels do not line up with
    /// the index: the entry marked 20 sits at index 19.
    /// </summary>
    public static readonly uint[] goldAwards = new uint[]
    {
        0,
        2,
        3,
        5,
        6,
        8,
        9,
        11,
        12,
        14,
        13,
        14,
        15,
        16,
        18,
        19,
        16,
        17,
        18,
        19,//20
        20,
        21,
        22,
        23,
        24,
        25,
        26,
        27,
        28,
        29,//30
        30,
        31,
        32,
        33,
        34,
        35,
        36,
        37,
        38,
        39, //40
        40,
        41,
        42,
        43,
        44,
        45,
        65,
        75,
        85,
        95, //50
        110,
        120,
        130,
        140,
        150,
        160,
        170,
        180,
        190,
        200, //60
    };

    public Profile profile;
    public ObjectId accountId;
    public string username;
    public string clanCode = string.Empty;
    public bool local;
    public bool isOnline;
    /// <summary>
    /// Qualified with global:: elsewhere in this class because this nested Server type hides the
    /// top-level Server class.
    /// </summary>
    public Server server = new Server();
    public Online online = new Online();

    public class Server
    {
        public Clan clan;
        /// <summary>
        /// Accumulated exp and silver. The isDirty flag lets a reader tell whether anything was
        /// added since it last cleared the flag.
        /// </summary>
        public Accum accum = new Accum();
        public Awards awards = new Awards();
        public float lastHP;

        public class Accum
        {
            /// <summary>
            /// Set by either property setter and never cleared inside Accum, so whoever consumes
            /// the values must reset it.
            /// </summary>
            public bool isDirty;
            public uint exp
            {
                get { return _exp; }

                set
                {
                    _exp = value;
                    isDirty = true;
                }
            }

            public uint silver
            {
                get { return _silver; }

                set
                {
                    _silver = value;
                    isDirty = true;
                }
            }

            private uint _exp;
            private uint _silver;

            /// <summary>
            /// Writes the backing fields directly, bypassing the setters, so isDirty keeps whatever
            /// value it had.
            /// </summary>
            public void Reset()
            {
                _exp = 0;
                _silver = 0;
            }
        }

        public class Awards
        {
            public float points;

            public uint silver
            {
                // Rounds points × 12 × Preferences.silverModificator to the nearest int. For
                // example, 2.5 points with a modificator of 1 gives 30.
                get { return (uint) Mathf.RoundToInt(points*12*Preferences.silverModificator); }
            }
        }
    }

    public class Online
    {
        public StatProfile statProfile = new StatProfile();
        public StatPlayer statPlayer = new StatPlayer();
        public uLink.NetworkPlayer networkPlayer;
        public Transform unit;
        public UnitGameLogic unitGameLogic;
        public Preferences.Devices device;
        public byte currentTeam;
        public Unit unitInfo;

        /// <summary>
        /// Per-match figures for one player. Reset zeroes the counters but keeps accountID,
        /// networkID and username.
        /// </summary>
        public class StatPlayer
        {
            public int damage_inflicted;
            public int injuries_inflicted;

            public int damage_received;
            public int injuries_received;
            public short deaths_critical_states;

            public short presence_duration;

            public int exp_gained;

            public byte flags_robbed;
            public byte flags_returned;
            public short robbers_killed;

            public string accountID;
            public int networkID;
            public string username;
        }

        public class StatProfile
        {
            public int expGained;
            public DateTime timeTransact;
            public int moneyTransact;
            public short sumFrags;
            public short deathsKilled;
            public short deathsCriticalStates;
            public short sumAssists;
            public int silverGainedSum;
            public short presenceDuration;
            public int damageInflicted;
            public int injuriesInflicted;
            public int damageReceived;
            public int injuriesReceived;
            public int flagsRobbed;
            public int flagsDelivered;
            public int flagsReturned;
            public int robbersKilled;
        }
    }

    /// <summary>
    /// One slot per team index 0..2, so totals survive a team switch in the middle of a match. The
    /// *CurTeam properties read and write the slot of online.currentTeam.
    /// </summary>
    public int[] frags = new int[3];
    public int fragsCurTeam
    {
        // Any currentTeam above 2 throws IndexOutOfRangeException here and in the other *CurTeam
        // accessors.
        get { return frags[online.currentTeam]; }
        set { frags[online.currentTeam] = value; }
    }
    public int[] assists = new int[3];

    public int assistsCurTeam
    {
        get { return assists[online.currentTeam]; }
        set { assists[online.currentTeam] = value; }
    }
    public int[] deaths = new int[3];

    public int deathsCurTeam
    {
        get { return deaths[online.currentTeam]; }
        set { deaths[online.currentTeam] = value; }
    }
    public int[] flagsDelivered = new int[3];

    public int flagsDeliveredCurTeam
    {
        get { return flagsDelivered[online.currentTeam]; }
        set { flagsDelivered[online.currentTeam] = value; }
    }

    public int fragsSum
    {
        // Totals across all three team slots. For example, frags {2,0,3} gives 5.
        get { return frags[0] + frags[1] + frags[2]; }
    }

    public int assistsSum
    {
        get { return assists[0] + assists[1] + assists[2]; }
    }

    public int deathsSum
    {
        get { return deaths[0] + deaths[1] + deaths[2]; }
    }

    public int flagsDeliveredSum
    {
        get { return flagsDelivered[0] + flagsDelivered[1] + flagsDelivered[2]; }
    }

    /// <summary>
    /// Clears the per-team counters and the per-match statPlayer counters. It leaves statProfile,
    /// server.accum and the identity fields untouched.
    /// </summary>
    public void Reset()
    {
        frags[0] = 0;
        frags[1] = 0;
        frags[2] = 0;
        deaths[0] = 0;
        deaths[1] = 0;
        deaths[2] = 0;
        assists[0] = 0;
        assists[1] = 0;
        assists[2] = 0;
        flagsDelivered[0] = 0;
        flagsDelivered[1] = 0;
        flagsDelivered[2] = 0;
        online.statPlayer.exp_gained = 0;
        online.statPlayer.presence_duration = 0;
        online.statPlayer.damage_inflicted = 0;
        online.statPlayer.injuries_inflicted = 0;
        online.statPlayer.damage_received = 0;
        online.statPlayer.injuries_received = 0;
        online.statPlayer.deaths_critical_states = 0;
        online.statPlayer.flags_robbed = 0;
        online.statPlayer.flags_returned = 0;
        online.statPlayer.robbers_killed = 0;
    }

    /// <summary>
    /// With no sample, the local player is compared. Callers that pass ids go through Get, which
    /// returns null for an unknown id, so an unknown sample id also falls back to the local player.
    /// </summary>
    public static bool CompareTeams(Player playerCompare, Player playerSample = null)
    {
        // In deathmatch nobody is a teammate. The client reads the mode from its server instance
        // only when one exists; the server reads it from the global Server class.
        if ((TanktasticAssembly.isClient && OnlineClient.serverInstanceNotNull && OnlineClient.serverInstance.gameModeIsDM)
            || (TanktasticAssembly.isServer && global::Server.gameModeIsDM))
            return false;

        if (playerSample == null)
            playerSample = GetLocal();

        return playerCompare.online.currentTeam == playerSample.online.currentTeam;
    }

    public static bool CompareTeams(int playerCompareID, int playerSampleID)
    {
        return CompareTeams(Get(playerCompareID), Get(playerSampleID));
    }

    public static bool CompareTeams(int playerCompareID)
    {
        return CompareTeams(Get(playerCompareID), null);
    }

    public static bool CompareTeams(byte team)
    {
        if ((TanktasticAssembly.isClient && OnlineClient.serverInstanceNotNull && OnlineClient.serverInstance.gameModeIsDM)
            || (TanktasticAssembly.isServer && global::Server.gameModeIsDM))
            return false;

        // Requires a registered local player, because GetLocal indexes the dictionary directly.
        return team == GetLocal().online.currentTeam;
    }

    public static bool CompareTeams(byte team1, byte team2)
    {
        if ((TanktasticAssembly.isClient && OnlineClient.serverInstanceNotNull && OnlineClient.serverInstance.gameModeIsDM)
            || (TanktasticAssembly.isServer && global::Server.gameModeIsDM))
            return false;

        return team1 == team2;
    }

    public static class Colors
    {
        public const string Common = "ffff00";
        public const string Self = "00ff00";
        public const string Friend = "0064ff";
        public const string Enemy = "ff0000";
        public const string Neutral = "ffffff";
        public const string Admin = "ff00ff";
        public const string FriendlyTeam = "0064ff";
        public const string EnemyTeam = "ff0000";
        public const string ShowHealing = "00ff00";
        public const string ShowDamage = "ff0000";
        public const string ShowExp = "ffff00";

        /// <summary>
        /// Nullable caches. Each property fills its cache on first access with ?? and returns the
        /// cached value afterwards, so ColorFromHex runs at most once per color.
        /// </summary>
        private static Color? _SelfColor;
        private static Color? _FriendlyTeamColor;
        private static Color? _EnemyTeamColor;
        private static Color? _ShowHealingColor;
        private static Color? _ShowDamageColor;
        private static Color? _ShowExpColor;

        public static Color SelfColor
        {
            get { return (Color)(_SelfColor ?? (_SelfColor = ColorFromHex(Self))); }
        }

        public static Color FriendlyTeamColor
        {
            get { return (Color)(_FriendlyTeamColor ?? (_FriendlyTeamColor = ColorFromHex(FriendlyTeam))); }
        }

        public static Color EnemyTeamColor
        {
            get { return (Color)(_EnemyTeamColor ?? (_EnemyTeamColor = ColorFromHex(EnemyTeam))); }
        }

        public static Color ShowHealingColor
        {
            get { return (Color)(_ShowHealingColor ?? (_ShowHealingColor = ColorFromHex(ShowHealing))); }
        }

        public static Color ShowDamageColor
        {
            get { return (Color)(_ShowDamageColor ?? (_ShowDamageColor = ColorFromHex(ShowDamage))); }
        }

        public static Color ShowExpColor
        {
            get { return (Color)(_ShowExpColor ?? (_ShowExpColor = ColorFromHex(ShowExp))); }
        }

        /// <summary>
        /// Expects six hex digits as rrggbb and always sets alpha to 1. For example, "ff8000" gives
        /// r = 255/255 = 1, g = 128/255 ≈ 0.502 and b = 0.
        /// </summary>
        private static Color ColorFromHex(string hexColor)
        {
            // int.Parse with HexNumber throws FormatException on any non-hex character.
            int hex = int.Parse(hexColor, System.Globalization.NumberStyles.HexNumber);
            float r = ((hex & 0xff0000) >> 16) / 255f;
            float g = ((hex & 0xff00) >> 8) / 255f;
            float b = ((hex & 0xff) >> 0) / 255f;
            return new Color(r, g, b, 1f);
        }
    }

    /// <summary>
    /// Keyed by online.networkPlayer.id. Add is the only method that inserts entries.
    /// </summary>
    private static readonly Dictionary<int, Player> players = new Dictionary<int, Player>();

    public static bool Contains(int id)
    {
        return players.ContainsKey(id);
    }

    public static Player Get(int id)
    {
        // Returns null for an unknown id instead of throwing.
        return players.ContainsKey(id) ? players[id] : null;
    }

    public static Player GetLocal()
    {
        // Throws KeyNotFoundException if no player with localPlayerID is registered.
        return players[localPlayerID];
    }

    /// <summary>
    /// Matches on profile.username, not the username field, and returns the Id of the first match
    /// in dictionary order. It returns ObjectId.Empty when nothing matches.
    /// </summary>
    public static ObjectId GetPlayerID(string username)
    {
        // Any registered player with a null profile or profile.username throws
        // NullReferenceException during this scan.
        foreach (var keyValuePair in players.Where(player => player.Value.profile.username.Equals(username)))
            return keyValuePair.Value.profile.Id;
        return ObjectId.Empty;
    }

    public static List<Player> GetAll()
    {
        // ToList copies the values, so callers can iterate the result while players are added or
        // removed.
        return players.Values.ToList();
    }

    public static List<Player> GetAllExceptLocal()
    {
        return players.Where(keyValuePair => keyValuePair.Key != localPlayerID).Select(keyValuePair => keyValuePair.Value).ToList();
    }

    public static int GetCount()
    {
        return players.Count;
    }

    public static void Remove(int id)
    {
        if (players.ContainsKey(id))
            players.Remove(id);
    }

    public static void Remove(Player player)
    {
        try
        {
            // A null player or online section throws, and the catch logs the message instead of
            // propagating it.
            players.Remove(player.online.networkPlayer.id);
        }
        catch (Exception e)
        {
            Debug.Log("Remove Player Error: " + e.Message);
        }
    }

    public static void Remove(uLink.NetworkPlayer player)
    {
        try
        {
            players.Remove(player.id);
        }
        catch (Exception)
        {
            Debug.Log("Remove Player Error: " + player.id);
        }
    }

    /// <summary>
    /// Empties the roster but re-adds the local player, so GetLocal keeps working afterwards.
    /// </summary>
    public static void Clear()
    {
        Player localPlayer = null;

        if (players.ContainsKey(localPlayerID))
            localPlayer = players[localPlayerID];

        players.Clear();

        if (localPlayer != null)
            Add(localPlayer);
    }

    /// <summary>
    /// A duplicate network id replaces the earlier entry instead of throwing. localPlayerID follows
    /// the most recent player added with local set.
    /// </summary>
    public static void Add(Player player)
    {
        if (players.ContainsKey(player.online.networkPlayer.id))
            players.Remove(player.online.networkPlayer.id);
        players.Add(player.online.networkPlayer.id, player);
        if (player.local)
            localPlayerID = player.online.networkPlayer.id;
    }
}
