using GALLETIX;
using MongoDB.Bson;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using uLobby;
using UnityEngine;

namespace Tanktastic
{
    public class GuidComparer : IEqualityComparer<Guid>
    {
        public bool Equals(Guid a, Guid b)
        {
            return (a.CompareTo(b) == 0);
        }

        public int GetHashCode(Guid guid)
        {
            return guid.GetHashCode();
        }
    }

    /// <summary>
    /// аккаунт менеджер. Мэнеджер для управления(клиент), работы с аккаунтом на стороне сервера.
    /// </summary>
    public class AccountManager : MonoBehaviour
    {
        public class Operation
        {
            public enum Result : byte
            {
                /// <summary>
                /// "Успех" - метод смог успешно получить данные.
                /// </summary>
                Success,
                /// <summary>
                /// "Тайм аут" - метод не смог получить данные по времени.
                /// </summary>
                Timeout,
                /// <summary>
                /// "Неизвестно" - при возвращении данных метод ничего не смог получить в результате.
                /// </summary>
                Unknown
            }

            /// <summary>
            /// типы операций над списками
            /// </summary>
            public enum Type : byte
            {
                /// <summary>
                /// одиночная Операция
                /// </summary>
                One,
                /// <summary>
                /// множественные Операции
                /// </summary>
                Many
            }

            /// <summary>
            /// принимаемая функция в метод обратного вызова, может быть любой.
            /// </summary>
            public object action;

            /// <summary>
            /// тип операции, одиночная или множественная
            /// </summary>
            public Type type;

            public Guid guid;

            /// <summary>
            /// конструктор универсального метода для обратного вызова
            /// </summary>
            /// <param name="type">тип операции</param>
            public Operation(object action, Type type, Guid guid)
            {
                this.action = action;
                this.type = type;
                this.guid = guid;
            }

            /// <summary>
            /// Обратный вызов если Операция вышла по тайм-ауту
            /// </summary>
            public void Timeout()
            {
                switch (type)
                {
                    case Type.One:
                        (action as Action<Result, Profile>)(Result.Timeout, null);
                        break;

                    case Type.Many:
                        (action as Action<Result, List<Profile>>)(Result.Timeout, null);
                        break;
                }
            }
        }

        static private AccountManager _instance;

        static private readonly Dictionary<Guid, Operation> _operations = new Dictionary<Guid, Operation>(new GuidComparer());

        static public event Action<bool> OnPasswordRecovery;
        static public event Action<bool> OnPasswordChange;

        static public event Action<Profile> OnAccountSync;
        static public event Action<Profile> OnAccountLoggedIn;
        static public event Action<Profile> OnAccountLoggedOut;
        static public event Action<Profile> OnAccountRegistered;

        static public event Action<string, AccountError, DateTime> OnLogInFailed;
        static public event Action<string, AccountError> OnRegisterFailed;

        static public bool isLoggedIn { get; private set; }
        static public Profile loggedInAccount { get; private set; }

        static public void Initialize(LobbyPeerType type)
        {
            if (_instance != null)
            {
                Reset();
                return;
            }


            GameObject gameObject = new GameObject("Account Manager");

#if !DEVELOPMENT_BUILD && !UNITY_EDITOR
        gameObject.hideFlags = HideFlags.HideAndDontSave;
#endif

            UnityEngine.Object.DontDestroyOnLoad(gameObject);

            _instance = gameObject.AddComponent<AccountManager>();

            Lobby.AddListener(_instance);
        }

        static public void LogIn(string uid, string key, Profile.Authenticator.Kind authenticator)
        {
            if (!Lobby.isClient || !Lobby.isConnected)
            {
                if (OnLogInFailed != null)
                {
                    OnLogInFailed(uid, AccountError.Timeout, DateTime.Now);
                }

                return;
            }
            Lobby.RPC("AM_LogIn", Lobby.lobby, uid, key, authenticator, SystemInfo.deviceUniqueIdentifier);
        }

        static public void LogOut()
        {
            if (!Lobby.isClient || !Lobby.isConnected)
                return;

            Lobby.RPC("AM_LogOut", Lobby.lobby);
        }

        static public void Register(string username, string password, string email)
        {
            if (!Lobby.isClient || !Lobby.isConnected)
            {
                if (OnRegisterFailed != null)
                {
                    OnRegisterFailed(username, AccountError.Timeout);
                }

                return;
            }

            Lobby.RPC("AM_Register", Lobby.lobby, username, password, email, SystemInfo.deviceUniqueIdentifier);
        }

        static public void UpdateAccount(ObjectId id, uint experience, uint silver)
        {
            if (Lobby.isServer && Lobby.isConnected)
            {
                Lobby.RPC("AM_UpdateProfile", Lobby.lobby, id, experience, silver);
            }
            else
            {
                Debug.Log("Can't use this method as not Server and not connected");
            }
        }

        public static void UpdatePlayersRoom(ObjectId id, ObjectId room)
        {
            if (Lobby.isServer && Lobby.isConnected)
            {
                Lobby.RPC("AM_UpdatePlayersRoom", Lobby.lobby, id, room);
            }
            else
            {
                Debug.Log("Can't use this method as not Server and not connected");
            }
        }

        static public void GetAccount(ObjectId id, Action<Operation.Result, Profile> action)
        {
            Lobby.RPC("AM_GetAccount", Lobby.lobby, id, SetAction(action, Operation.Type.One));
        }

        static public void GetAccounts(IEnumerable<ObjectId> ids, Action<Operation.Result, List<Profile>> action)
        {
            Lobby.RPC("AM_GetAccounts", Lobby.lobby, ids.ToArray(), SetAction(action, Operation.Type.Many));
        }

        static public void GetAccounts(ushort offset, byte count, Sort sort, Action<Operation.Result, List<Profile>> action)
        {
            Lobby.RPC("AM_GetAccoutsSorted", Lobby.lobby, offset, count, sort, SetAction(action, Operation.Type.Many));
        }

        static public void ChangePassword(string password)
        {
            if (!Lobby.isClient || !Lobby.isConnected)
            {
                if (OnPasswordChange != null)
                {
                    OnPasswordChange(false);
                }

                return;
            }

            Lobby.RPC("AM_ChangePassword", Lobby.lobby, password);
        }

        static public void RecoverPassword(string uid)
        {
            if (!Lobby.isClient || !Lobby.isConnected)
            {
                if (OnPasswordRecovery != null)
                {
                    OnPasswordRecovery(false);
                }

                return;
            }

            Lobby.RPC("AM_RecoverPassword", Lobby.lobby, uid);
        }

        static private void Reset()
        {
            _operations.Clear();

            if (Lobby.isClient)
            {
                loggedInAccount = null;
                isLoggedIn = false;
            }
            
        }

        [RPC]
        protected void AM_ResultOne(Guid guid, Operation.Result result, Profile profile)
        {
            if (!_operations.ContainsKey(guid))
                return;

            var action = _operations[guid].action as Action<Operation.Result, Profile>;

            if (action != null)
                action(result, profile);

            _operations.Remove(guid);
        }

        [RPC]
        protected void AM_ResultMany(Guid guid, Operation.Result result, Profile[] profiles)
        {
            if (!_operations.ContainsKey(guid))
                return;

            var action = _operations[guid].action as Action<Operation.Result, List<Profile>>;

            if (action != null)
                action(result, profiles.ToList());
            
            _operations.Remove(guid);
        }

        [RPC]
        protected void AM_Sync(Profile account, LobbyMessageInfo info)
        {
            loggedInAccount = account;

            if (OnAccountSync != null)
                OnAccountSync(account);
        }

        [RPC]
        protected void AM_LogInSucceded(Profile account, LobbyMessageInfo info)
        {
            isLoggedIn = true;
            loggedInAccount = account;

            if (OnAccountLoggedIn != null)
                OnAccountLoggedIn(account);
        }

        [RPC]
        protected void AM_LogInFailed(string username, AccountError error, DateTime time, LobbyMessageInfo info)
        {
            isLoggedIn = false;
            loggedInAccount = null;

            if (OnLogInFailed != null)
                OnLogInFailed(username, error, time);
        }

        [RPC]
        protected void AM_LoggedOut(Profile account, LobbyMessageInfo info)
        {
            isLoggedIn = false;
            loggedInAccount = null;

            if (OnAccountLoggedOut != null)
                OnAccountLoggedOut(account);
        }

        [RPC]
        protected void AM_RegisterSucceded(Profile account, LobbyMessageInfo info)
        {
            if (OnAccountRegistered != null)
                OnAccountRegistered(account);
        }

        [RPC]
        protected void AM_RegisterFailed(string username, AccountError error, LobbyMessageInfo info)
        {
            if (OnRegisterFailed != null)
                OnRegisterFailed(username, error);
        }

        static private Guid SetAction(object callback, Operation.Type type)
        {
            Guid guid = Guid.NewGuid();

            _operations.Add(guid, new Operation(callback, type, guid));

            _instance.StartCoroutine(CheckTimeout(10.0f, guid));

            return guid;
        }

        static private IEnumerator CheckTimeout(float time, Guid guid)
        {
            yield return new WaitForSeconds(time);

            if (!_operations.ContainsKey(guid)) yield break;

            _operations[guid].Timeout();

            _operations.Remove(guid);
        }
    }
}
