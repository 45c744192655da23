/*
 * Keeps a client-side copy of the clan world map and sends clan actions to the lobby server.
 * Initialize creates one hidden, persistent instance, registers it as a Lobby listener and loads
 * the static world asset. Region objects copy their fixed properties from that asset whenever
 * their index is set. Each request method sends an RPC tagged with a fresh Guid and parks the
 * caller's callback in a pending-operations table, which WDM_Result or a ten-second timeout then
 * consumes. The server pushes region state through WDM_SyncRegions and WDM_SyncRegion, which
 * update the shared list and raise the static events.
 */
using UnityEngine;
using System.Collections.Generic;
using uLobby;
using System;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using uLink;
using Tanktastic;
using System.Collections;
using BitStream = uLink.BitStream;


public class WorldManager : UnityEngine.MonoBehaviour
{
    /// <summary>
    /// REGIONS_QUANTITY only sets the initial capacity of the regions list below; the list's real
    /// count comes from whatever array WDM_SyncRegions receives.
    /// </summary>
    public const int MAXIMUM_FORTIFICATION_LEVEL = 9,
                     MAXIMUM_INFRASTRUCTURE_LEVEL = 9,
                     MAXIMUM_INDUSTRY_LEVEL = 9,
                     REGION_PURCHASE_MOD = 1,
                     MAXIMUM_PURCHASABLE_REGIONS = 5,
                     FORCES_GOLD_PRICE = 1,
                     FORCES_SILVER_PRICE = 5,
                     REGIONS_QUANTITY = 24;
    public const float HEARTBEAT_DELAY = 0.3f;

    /// <summary>
    /// One map region. BsonIgnore members are not stored in MongoDB and are not written by
    /// Serializer; they are refilled from the static world asset every time index is assigned. Only
    /// the ownership and building state in the database region is persisted and sent.
    /// </summary>
    [Serializable]
    public class Region
    {
        public enum Structure: byte { Fortification, Industry, Infrastructure }
        public enum Terrain: byte { Plains, Hills, Forest, Desert, Swamp, Mountains, City }

        public const string COLLECTION = "region";

        [BsonIgnore] public string name;
        [BsonIgnore] public Terrain terrain;
        [BsonIgnore] public GameRegion.Region nativeUnits;
        /// <summary>
        /// neighbors is persisted, but Populate still overwrites it with the static entry's array
        /// reference. The region and the asset then share one array, so changing its elements
        /// changes both.
        /// </summary>
        public int[] neighbors;
        [BsonIgnore] public byte utc;

        [BsonIgnore] public int basePurchaseCost;
        [BsonIgnore] public int baseProfit;

        [BsonIgnore] public Vector3 meshCenter;
        [BsonIgnore] public int meshIndex;

        private ushort _index;

        public Region() { }

        /// <summary>
        /// Assigning index first fills the static members. Owner is left at its default value,
        /// color holds Unity's string form of grey, the levels and forces start at zero and
        /// protection is the current UTC time.
        /// </summary>
        public Region(ushort index)
        {
            this.index = index;
            color = Color.grey.ToString();
            capital = false;
            fortification = 0;
            infrastructure = 0;
            production = 0;
            forces = 0;
            protection = DateTime.UtcNow;
        }

        #region database fields
        public ObjectId Id { get; set; }
        /// <summary>
        /// The setter calls Populate, so every assignment, including the one inside Deserializer's
        /// object initializer, needs StaticRegions loaded and a value that is a valid index into
        /// its regions.
        /// </summary>
        public ushort index
        {
            get { return _index; }
            set { _index = value; Populate(); }
        }

        public ObjectId owner { get; set; }
        public string color { get; set; }

        public bool capital { get; set; }
        public ushort fortification { get; set; }
        public ushort infrastructure { get; set; }
        public ushort production { get; set; }
        public uint forces { get; set; }

        public DateTime protection { get; set; }
        #endregion

        /// <summary>
        /// Copies the fixed per-index properties from the static asset. None of these is sent over
        /// the network, because the receiving side recomputes them from index.
        /// </summary>
        void Populate()
        {
            Region sr = StaticRegions.regions[index];

            name = sr.name;
            terrain = sr.terrain;
            nativeUnits = sr.nativeUnits;
            neighbors = sr.neighbors;
            utc = sr.utc;

            basePurchaseCost = sr.basePurchaseCost;
            baseProfit = sr.baseProfit;
        }

        /// <summary>
        /// Writes the persistent fields in a fixed order that Deserializer must read back
        /// identically. Adding, removing or reordering a field needs the same change in both
        /// methods.
        /// </summary>
        public static void Serializer(BitStream stream, object value, params object[] codecOptions)
        {
            Region r = (Region)value;

            stream.Write(r.Id);
            stream.WriteUInt16(r.index);
            stream.Write(r.owner);
            stream.WriteString(r.color);
            stream.WriteBoolean(r.capital);
            stream.WriteUInt16(r.fortification);
            stream.WriteUInt16(r.infrastructure);
            stream.WriteUInt16(r.production);
            stream.WriteUInt32(r.forces);
            stream.WriteDateTime(r.protection);
        }

        /// <summary>
        /// Reading index inside the initializer triggers Populate, so a received region arrives
        /// with name, terrain, neighbors and costs already filled from the local asset.
        /// </summary>
        public static object Deserializer(BitStream stream, params object[] codecOptions)
        {
            return new Region()
                {
                    Id = stream.Read<ObjectId>(),
                    index = stream.ReadUInt16(),
                    owner = stream.Read<ObjectId>(),
                    color = stream.ReadString(),
                    capital = stream.ReadBoolean(),
                    fortification = stream.ReadUInt16(),
                    infrastructure = stream.ReadUInt16(),
                    production = stream.ReadUInt16(),
                    forces = stream.ReadUInt32(),
                    protection = stream.ReadDateTime()
                };
        }
    }
    /// <summary>
    /// An attack from one region on another with a committed number of forces. Its battle data is
    /// only carried over the wire for the Running and Ended stages.
    /// </summary>
    public class Attack
    {
        public enum Stage: byte { Started, Running, Ended, Cancelled }

        public const string COLLECTION = "attack";

        public Attack() { }

        public Attack(ushort from, ushort to, ObjectId commander, ushort forces, DateTime arrived)
        {
            stage = Stage.Started;
            this.from = from;
            this.to = to;
            this.commander = commander;
            this.forces = forces;
            created = DateTime.UtcNow;
            this.arrived = arrived;
        }

        #region database fields
        public ObjectId Id { get; set; }
        public Stage stage { get; set; }
        public ushort from { get; set; }
        public ushort to { get; set; }
        public ObjectId commander { get; set; }
        public ushort forces { get; set; }
        public DateTime created { get; set; }
        public DateTime arrived { get; set; }
        public Battle battle { get; set; }
        #endregion

        public static void Serializer(BitStream stream, object value, params object[] codecOptions)
        {
            Attack a = (Attack)value;

            stream.Write(a.Id);
            stream.Write(a.stage);
            stream.WriteUInt16(a.from);
            stream.WriteUInt16(a.to);
            stream.Write(a.commander);
            stream.WriteUInt16(a.forces);
            stream.WriteDateTime(a.created);
            stream.WriteDateTime(a.arrived);
            // Deserializer uses the identical stage test, so writer and reader stay aligned. A
            // Started or Cancelled attack is received with battle left null.
            if (a.stage == Stage.Running || a.stage == Stage.Ended)
                stream.Write(a.battle);
        }

        public static object Deserializer(BitStream stream, params object[] codecOptions)
        {
            Attack a = new Attack()
            {
                Id = stream.Read<ObjectId>(),
                stage = stream.Read<Stage>(),
                from = stream.ReadUInt16(),
                to = stream.ReadUInt16(),
                commander = stream.Read<ObjectId>(),
                forces = stream.ReadUInt16(),
                created = stream.ReadDateTime(),
                arrived = stream.ReadDateTime()
            };
            if (a.stage == Stage.Running || a.stage == Stage.Ended)
                a.battle = stream.Read<Battle>();
            return a;
        }
    }
    /// <summary>
    /// Combat details and outcome, serialized field-for-field with no optional parts, so its
    /// Serializer and Deserializer orders must always match.
    /// </summary>
    public class Battle
    {
        public enum Winner: byte { Default, Attacker, Defender }

        public Battle() { }

        #region database fields
        public DateTime started { get; set; }
        public DateTime ended { get; set; }

        public string room { get; set; }
        public string password { get; set; }

        public float attackerDeathModifier { get; set; }
        public float defenderDeathModifier { get; set; }

        public uint attackerForces { get; set; }
        public uint defenderForces { get; set; }

        public uint attackerCasualties { get; set; }
        public uint defenderCasualties { get; set; }

        public Winner winner { get; set; }
        #endregion

        public static void Serializer(BitStream stream, object value, params object[] codecOptions)
        {
            Battle b = (Battle)value;

            stream.WriteDateTime(b.started);
            stream.WriteDateTime(b.ended);
            stream.WriteString(b.room);
            stream.WriteString(b.password);
            stream.WriteSingle(b.attackerDeathModifier);
            stream.WriteSingle(b.defenderDeathModifier);
            stream.WriteUInt32(b.attackerForces);
            stream.WriteUInt32(b.defenderForces);
            stream.WriteUInt32(b.attackerCasualties);
            stream.WriteUInt32(b.defenderCasualties);
            stream.Write(b.winner);
        }

        public static object Deserializer(BitStream stream, params object[] codecOptions)
        {
            return new Battle()
            {
                started = stream.ReadDateTime(),
                ended = stream.ReadDateTime(),
                room = stream.ReadString(),
                password = stream.ReadString(),
                attackerDeathModifier = stream.ReadSingle(),
                defenderDeathModifier = stream.ReadSingle(),
                attackerForces = stream.ReadUInt32(),
                defenderForces = stream.ReadUInt32(),
                attackerCasualties = stream.ReadUInt32(),
                defenderCasualties = stream.ReadUInt32(),
                winner = stream.Read<Battle.Winner>()
            };
        }
    }
    /// <summary>
    /// A transfer of forces from one region to another. It starts directly in the Running stage,
    /// with no Started stage as Attack has.
    /// </summary>
    public class Reinforcement
    {
        public enum Stage: byte { Running, Ended, Cancelled }

        public const string COLLECTION = "reinforcement";

        public Reinforcement() { }

        public Reinforcement(ushort from, ushort to, ObjectId owner, ushort forces, DateTime arrived)
        {
            stage = Stage.Running;
            this.from = from;
            this.to = to;
            this.owner = owner;
            this.forces = forces;
            created = DateTime.UtcNow;
            this.arrived = arrived;
        }

        #region database fields
        public ObjectId Id { get; set; }
        public Stage stage { get; set; }
        public ObjectId owner { get; set; }
        public ushort from { get; set; }
        public ushort to { get; set; }
        public uint forces { get; set; }
        public DateTime created { get; set; }
        public DateTime arrived { get; set; }
        #endregion
    }

    /// <summary>
    /// A pending request: the caller's callback kept as object, a kind value that tells Timeout how
    /// to cast it, and the Guid the server echoes back in WDM_Result.
    /// </summary>
    public class Operation
    {
        public enum Result: byte { Success, Timeout, Unknown }
        public enum Type: byte { Empty }

        public object action;
        public Type type;
        public Guid guid;

        public Operation(object action, Type type, Guid guid)
        {
            this.action = action;
            this.type = type;
            this.guid = guid;
        }

        /// <summary>
        /// For Empty, the only kind, the action is treated as Action&lt;Result&gt; and told
        /// Timeout. The table entry itself is removed by CheckTimeout, not here.
        /// </summary>
        public void Timeout()
        {
            switch (type)
            {
                case Type.Empty:
                    (action as Action<Result>).Invoke(Result.Timeout);
                    break;
            }
        }
    }

    /// <summary>
    /// OnRegionUpdated and OnRegionsLoaded are raised by the sync RPCs below. Being static, these
    /// events keep their subscribers referenced beyond any scene object.
    /// </summary>
    public static event Action<Region> OnRegionUpdated;
    public static event Action<List<Region>> OnRegionsLoaded;

    public static event Action<Attack> OnAttackStarted;
    public static event Action<Attack> OnAttackEnded;
    public static event Action<Attack> OnAttackCancelled;

    public static event Action<Battle> OnBattleStarted;
    public static event Action<Battle> OnBattleEnded;

    public static event Action<Reinforcement> OnReinforcementStarted;
    public static event Action<Reinforcement> OnReinforcementCancelled;
    public static event Action<Reinforcement> OnReinforcementArrived;

    /// <summary>
    /// Jagged table of two groups, each with three rows of nine entries. Three matches the number
    /// of Structure values and nine matches the level caps of 9.
    /// </summary>
    private static readonly ushort[][][] STRUCTURES_PRICES = {
	    new ushort[][] {
		            new ushort[] {  100,   200,   300,   400,   500,   600,   700,   800,    900 },
		            new ushort[] {  100,   200,   300,   400,   500,   600,   700,   800,    900 },
		            new ushort[] {  100,   200,   300,   400,   500,   600,   700,   800,    900 }
	     },
	    new ushort[][] {
		            new ushort[] {   10,    20,    30,    40,    50,    60,    70,    80,     90 },
		            new ushort[] {   10,    20,    30,    40,    50,    60,    70,    80,     90 },
		            new ushort[] {   10,    20,    30,    40,    50,    60,    70,    80,     90 }
	     }
	};

    /// <summary>
    /// WDM_SyncRegion indexes this list directly by Region.index, so it must hold the regions in
    /// index order.
    /// </summary>
    private static readonly List<Region> regions = new List<Region>(REGIONS_QUANTITY);
    private static readonly Dictionary<ObjectId, Attack> attacks = new Dictionary<ObjectId, Attack>(new ObjectIdComparer());
    private static readonly Dictionary<ObjectId, Battle> battles = new Dictionary<ObjectId, Battle>(new ObjectIdComparer());
    private static readonly Dictionary<ObjectId, Reinforcement> reinforcements = new Dictionary<ObjectId, Reinforcement>(new ObjectIdComparer());
    private static readonly List<Guid> refinery = new List<Guid>();
    /// <summary>
    /// Requests awaiting an answer, keyed by the Guid sent with their RPC. An entry is removed by
    /// WDM_Result or CheckTimeout, whichever runs first.
    /// </summary>
    private static readonly Dictionary<Guid, Operation> _operations = new Dictionary<Guid, Operation>(new GuidComparer());

    /// <summary>
    /// Static world asset loaded in Initialize. Region.Populate reads it, so no region can be
    /// constructed or deserialized before Initialize has run.
    /// </summary>
    private static WorldDatabase StaticRegions;
    private static WorldManager _instance;

    /// <summary>
    /// Runs once; later calls return at the first check. The GameObject is hidden, unsaved and kept
    /// across scene loads, so timeout coroutines and RPC callbacks survive level changes.
    /// </summary>
    public static void Initialize(LobbyPeerType type)
    {
        if (_instance != null)
            return;

        GameObject go = new GameObject("World Manager");
        go.hideFlags = HideFlags.HideAndDontSave;
        DontDestroyOnLoad(go);
        _instance = go.AddComponent<WorldManager>();

        // Registering with Lobby lets the server's WDM_ RPCs reach the callback methods on this
        // component.
        Lobby.AddListener(_instance);

        StaticRegions = (WorldDatabase)Resources.Load("World", typeof(WorldDatabase));

        switch (type)
        {
            case LobbyPeerType.DatabaseMaster:
                break;
            case LobbyPeerType.DatabaseWorker:
                break;
            case LobbyPeerType.Game:
                break;
        }
    }

    /// <summary>
    /// Asks for world updates only when the logged-in account belongs to a clan. UnSubscribe sends
    /// its RPC without that check.
    /// </summary>
    public static void Subscribe()
    {
        if (AccountManager.loggedInAccount.clan != ObjectId.Empty)
            Lobby.RPC("WDM_Subscribe", Lobby.lobby);
    }
    public static void UnSubscribe()
    {
        Lobby.RPC("WDM_UnSubscribe", Lobby.lobby);
    }

    /// <summary>
    /// Each request method follows the same pattern. Without a clan, the callback runs immediately
    /// with Unknown and no operation is recorded. Otherwise the callback is registered and its Guid
    /// travels as the last RPC argument.
    /// </summary>
    public static void PurchaseRegion(ushort region, Currency currency, Action<Operation.Result> callback)
    {
        if (AccountManager.loggedInAccount.clan != ObjectId.Empty)
            Lobby.RPC("WDM_PurchaseRegion", Lobby.lobby, region, currency, SetAction(callback, Operation.Type.Empty));
        else
            callback.Invoke(Operation.Result.Unknown);
    }
    public static void AttackRegion(ushort from, ushort to, ushort forces, Action<Operation.Result> callback)
    {
        if (AccountManager.loggedInAccount.clan != ObjectId.Empty)
            Lobby.RPC("WDM_AttackRegion", Lobby.lobby, from, to, forces, SetAction(callback, Operation.Type.Empty));
        else
            callback.Invoke(Operation.Result.Unknown);
    }
    public static void ProduceForces(ushort region, ushort amount, Currency currency, Action<Operation.Result> callback)
    {
        if (AccountManager.loggedInAccount.clan != ObjectId.Empty)
            Lobby.RPC("WDM_ProduceForces", Lobby.lobby, region, amount, currency, SetAction(callback, Operation.Type.Empty));
        else
            callback.Invoke(Operation.Result.Unknown);
    }
    public static void MoveForces(ushort from, ushort to, ushort amount, Action<Operation.Result> callback)
    {
        if (AccountManager.loggedInAccount.clan != ObjectId.Empty)
            Lobby.RPC("WDM_MoveForces", Lobby.lobby, from, to, amount, SetAction(callback, Operation.Type.Empty));
        else
            callback.Invoke(Operation.Result.Unknown);
    }
    public static void BuildStructure(ushort region, Region.Structure structure, Currency currency, Action<Operation.Result> callback)
    {
        if (AccountManager.loggedInAccount.clan != ObjectId.Empty)
            Lobby.RPC("WDM_BuildStructure", Lobby.lobby, region, structure, currency, SetAction(callback, Operation.Type.Empty));
        else
            callback.Invoke(Operation.Result.Unknown);
    }

    /// <summary>
    /// Registers the callback and starts its ten-second timeout; it dereferences _instance, so
    /// Initialize must have run. Example: a request at t=0 whose WDM_Result arrives at t=3 gets
    /// that result, and at t=10 the coroutine finds no entry and stops. With no reply, the callback
    /// gets Timeout at t=10, and a reply at t=12 is ignored.
    /// </summary>
    private static Guid SetAction(object callback, Operation.Type type)
    {
        Guid guid = Guid.NewGuid();
        _operations.Add(guid, new Operation(callback, type, guid));
        _instance.StartCoroutine(CheckTimeout(10.0f, guid));
        return guid;
    }

    /// <summary>
    /// Both this coroutine and WDM_Result remove the entry after acting, so each registered
    /// callback fires at most once.
    /// </summary>
    private static IEnumerator CheckTimeout(float time, Guid guid)
    {
        yield return new WaitForSeconds(time);
        if (!_operations.ContainsKey(guid))
            yield break;
        _operations[guid].Timeout();
        _operations.Remove(guid);
    }

    #region callbacks

    [UnityEngine.RPC]
    protected void WDM_Result(Guid guid, Operation.Result result)
    {
        // Unknown Guids, such as a reply arriving after the timeout or a repeated reply, are
        // dropped.
        if (!_operations.ContainsKey(guid))
            return;

        // A callback of another delegate type is not invoked, but its entry is still removed.
        Action<Operation.Result> action = _operations[guid].action as Action<Operation.Result>;
        if (action != null)
            action(result);

        _operations.Remove(guid);
    }

    [UnityEngine.RPC]
    protected void WDM_SyncRegions(Region[] array, bool dummy)
    {
        // Replaces the whole list with the server's array. Listeners receive the live list, not a
        // copy, so later WDM_SyncRegion calls change what they hold.
        regions.Clear();
        regions.AddRange(array);
        if (OnRegionsLoaded != null)
            OnRegionsLoaded(regions);
    }
    [UnityEngine.RPC]
    protected void WDM_SyncRegion(Region region)
    {
        // Overwrites the slot at the region's own index, so a full sync must have filled the list
        // first; an index at or beyond its count throws.
        regions[region.index] = region;
        if (OnRegionUpdated != null)
            OnRegionUpdated(region);
    }

    #endregion
}
