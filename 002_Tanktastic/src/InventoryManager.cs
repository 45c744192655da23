using static GameData.Vehicles;
using MongoDB.Bson;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Tanktastic;
using uLobby;
using UnityEngine;

using Object = UnityEngine.Object;

public class InventoryManager : MonoBehaviour
{
    public enum SyncType : byte
    {
        Replace,
        Append,
        Remove
    }

    public class Operation
    {
        public enum Result : byte
        {
            Success,
            Timeout,
            AlreadyRunning,
            Unknown,
            AlreadyHave,
            NotEnoughMoneyOrRank
        }

        public enum Type : byte
        {
            Empty
        }

        public object action;

        public Type type;

        public Guid guid;

        public Operation(object action, Type type, Guid guid)
        {
            this.action = action;
            this.type = type;
            this.guid = guid;
        }

        public void Timeout()
        {
            switch (type)
            {
                case Type.Empty:
                    (action as Action<Result>)(Result.Timeout);
                    break;
            }
        }
    }

    static private Operation _operation;

    static private InventoryManager _instance;

    static public Dictionary<Species, UnitDatabase> unitDatabases;

    static public event Action<List<Unit>, Unit> OnInventorySync;

    static public List<Unit> units { get; private set; }

    static public Unit currentUnit { get { return AccountManager.loggedInAccount != null ? units.FirstOrDefault(unit => unit.Id == AccountManager.loggedInAccount.currentUnit) : null; } }

    static private void OnAccountLoggedIn(Profile profile)
    {
        Lobby.RPC("IVM_TrySync", Lobby.lobby);
    }

    public static void Initialize(LobbyPeerType type)
    {
        if (_instance != null)
        {
            Reset();
            return;
        }

        GameObject gameObject = new GameObject("Inventory Manager");

#if !DEVELOPMENT_BUILD && !UNITY_EDITOR
        gameObject.hideFlags = HideFlags.HideAndDontSave;
#endif

        Object.DontDestroyOnLoad(gameObject);

        _instance = gameObject.AddComponent<InventoryManager>();

        Lobby.AddListener(_instance);

        switch (type)
        {
            case LobbyPeerType.OutgoingConnection:
            case LobbyPeerType.MasterClient:
                units = new List<Unit>();

                AccountManager.OnAccountLoggedIn += OnAccountLoggedIn;
                break;
            
            case LobbyPeerType.GameClient:
                unitDatabases = Enum.GetValues(typeof(Species)).Cast<Species>().ToDictionary(species => species, species => (UnitDatabase)Resources.Load("UnitDatabase/" + species, typeof(UnitDatabase)));

                break;
        }
    }

    static public void PurchaseUnit(Species species, Currency currency, Action<Operation.Result> callback)
    {
        if (_operation == null)
        {
            Lobby.RPC("IVM_PurchaseUnit", Lobby.lobby, species, currency, SetAction(callback, Operation.Type.Empty));
        }
        else
        {
            callback(Operation.Result.AlreadyRunning);
        }
    }

    static public void SelectUnit(ObjectId unitid, Action<Operation.Result> callback)
    {
        if (_operation == null)
        {
            Lobby.RPC("IVM_SelectUnit", Lobby.lobby, unitid, SetAction(callback, Operation.Type.Empty));
        }
        else
        {
            callback(Operation.Result.AlreadyRunning);
        }
    }

    static public void PurchaseCamouflage(ObjectId unitid, byte camouflage, Currency currency, Action<Operation.Result> callback)
    {
        if (_operation == null)
        {
            Lobby.RPC("IVM_PurchaseCamouflage", Lobby.lobby, unitid, camouflage, currency, SetAction(callback, Operation.Type.Empty));
        }
        else
        {
            callback(Operation.Result.AlreadyRunning);
        }
    }

    static public void SelectCamouflage(ObjectId unitid, byte camouflage, Action<Operation.Result> callback)
    {
        if (_operation == null)
        {
            Lobby.RPC("IVM_SelectCamouflage", Lobby.lobby, unitid, camouflage, SetAction(callback, Operation.Type.Empty));
        }
        else
        {
            callback(Operation.Result.AlreadyRunning);
        }
    }

    static public void PurchaseModification(ObjectId unitid, UpgradesInfo.UpgradeType type, Currency currency, Action<Operation.Result> callback)
    {
        if (_operation == null)
        {
            Lobby.RPC("IVM_PurchaseModification", Lobby.lobby, unitid, type, currency, SetAction(callback, Operation.Type.Empty));
        }
        else
        {
            callback(Operation.Result.AlreadyRunning);
        }
    }

    [RPC]
    protected void IVM_SyncEmpty()
    {
        if (OnInventorySync != null)
            OnInventorySync(units, currentUnit);
    }

    [RPC]
    protected void IVM_SyncOne(Unit unit, SyncType syncType)
    {
        switch (syncType)
        {
            case SyncType.Append:
                units.Add(unit);
                break;

            case SyncType.Remove:
                int index = units.FindIndex(e => e.Id == unit.Id);

                if (index != -1)
                {
                    units.RemoveAt(index);
                }
                else
                {
                    Debug.Log("Index is wrong: " + index + ". No such unit");
                }
                break;

            case SyncType.Replace:
                index = units.FindIndex(e => e.Id == unit.Id);

                if (index != -1)
                {
                    units[index] = unit;
                }
                else
                {
                    Debug.Log("Index is wrong: " + index + ". No such unit");
                }
                break;
        }

        if (OnInventorySync != null)
            OnInventorySync(units, currentUnit);
    }

    [RPC]
    protected void IVM_SyncMany(Unit[] array, bool dummy)
    {
        units = array.ToList();

        if (OnInventorySync != null)
            OnInventorySync(units, currentUnit);
    }

    [RPC]
    protected void IVM_Result(Guid guid, Operation.Result result)
    {
        if (_operation == null || _operation.guid != guid)
            return;

        var action = _operation.action as Action<Operation.Result>;

        _operation = null;

        if (action != null)
            action(result);
    }

    static private Guid SetAction(object callback, Operation.Type type)
    {
        Guid guid = Guid.NewGuid();

        _operation = new Operation(callback, type, guid);

        _instance.StartCoroutine(CheckTimeout(10.0f, guid));

        return guid;
    }

    static private IEnumerator CheckTimeout(float time, Guid guid)
    {
        yield return new WaitForSeconds(time);

        if (_operation == null || _operation.guid != guid)
            yield break;

        var operation = _operation;

        _operation = null;

        operation.Timeout();
    }

    static private void Reset()
    {
        _operation = null;
        if (units != null)
            units.Clear();
    }
}
