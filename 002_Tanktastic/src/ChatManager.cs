/*
 * Keeps one hidden listener that lasts across scenes and relays chat through the lobby. Static
 * methods send subscribe, unsubscribe and message RPCs to the lobby server, and RPC handlers on
 * the instance store the admin list and incoming messages. Each incoming message is added to its
 * channel's short history before OnMessage fires. A second Initialize call only clears state.
 */
using System.Collections.Generic;
using Tanktastic;
using UnityEngine;
using uLobby;

public class ChatManager : MonoBehaviour
{
	/// <summary>
	/// A delegate function is required to bind ChatManager.OnMessage.
	/// It must have a single parameter of type Message or derived type.
	/// </summary>
	public delegate void OnMessageReceived( Message message );

	private static ChatManager _instance = null;


	/// <summary>
	/// Administrators as supplied by the lobby server.
	/// </summary>
	public static readonly List<Administrator> Administrators = new List<Administrator>();

	public static readonly Dictionary<string, Channel> Channels = new Dictionary<string, Channel>();

	public class Channel
	{
		public readonly List<LobbyPeer> members;
		public readonly List<Message> messages;

		public Channel( int count )
		{
			members = new List<LobbyPeer>( count );
			messages = new List<Message>( 100 );
		}
	}



	/// <summary>
	/// Called when a message is received.
	/// </summary>
	public static event OnMessageReceived OnMessage;

	public static void Initialize( LobbyPeerType type )
	{
		// A repeated call keeps the existing listener and only wipes channels and admins.
		if ( _instance != null )
		{
			Reset();
			return;
		}

		GameObject go = new GameObject( "Chat Manager" ) { hideFlags = HideFlags.HideAndDontSave };
		DontDestroyOnLoad( go );
		_instance = go.AddComponent<ChatManager>();
		Lobby.AddListener( _instance );
	}

	public static void SubscribeChannel( string channel )
	{
		// A duplicate subscription sends no second RPC.
		if ( Channels.ContainsKey( channel ) )
			return;

		Lobby.RPC( "CM_Subscribe", Lobby.lobby, channel );
		Channels.Add( channel, new Channel( 16 ) );
	}

	public static void UnsubscribeChannel( string channel )
	{
		Lobby.RPC( "CM_Unsubscribe", Lobby.lobby, channel );
		Channels.Remove( channel );
	}

	public static void Message( string channel, string text )
	{
		Lobby.RPC( "CM_Message", Lobby.lobby, new Message( channel, text ) );
	}

	[RPC]
	protected void CM_SetAdmins( Administrator[] admins, bool dummy, LobbyMessageInfo info )
	{
		Administrators.Clear();
		Administrators.AddRange( admins );
	}

	[RPC]
	protected void CM_PublicMessage( Message message, LobbyMessageInfo info )
	{
		// History is updated before listeners run, so handlers already see the new message in
		// Channels.
		ProcessHistory( message );

		if ( OnMessage != null )
			OnMessage( message );
	}

	private static void Reset()
	{
		Channels.Clear();
		Administrators.Clear();
	}

	private static void ProcessHistory( Message message )
	{
		// Messages for channels not subscribed locally skip history but still reach OnMessage.
		if ( !Channels.ContainsKey( message.channel ) )
			return;

		Channels[message.channel].messages.Add( message );

		// When the 20th message is added, the oldest is dropped, so a channel holds at most 19
		// messages.
		if ( Channels[message.channel].messages.Count > 19 )
			Channels[message.channel].messages.RemoveAt( 0 );
	}
}
