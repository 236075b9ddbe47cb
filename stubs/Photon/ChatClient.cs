// Stand-in for Photon Chat's ChatClient (not the library): an in-process chat service shared by every
// ChatClient in the process; what the service answers reaches the listener on the client's next Service().
// A test may take the service down: a connect then fails, as Photon Chat's does, with OnDisconnected.
using System;
using System.Collections.Generic;

namespace ExitGames.Client.Photon.Chat
{
	public class ChatClient
	{
		class Channel
		{
			public readonly List<ChatClient> subscribers = new List<ChatClient>();
			public readonly List<string> senders = new List<string>();
			public readonly List<object> messages = new List<object>();
		}

		static readonly Dictionary<string, Channel> channels = new Dictionary<string, Channel>();
		public static bool down;

		readonly IChatClientListener listener;
		readonly Queue<Action> incoming = new Queue<Action>();
		ChatState state;
		string userId;

		/// <summary>
		/// protocol is ignored here, while Photon Chat uses it to choose its transport.
		/// </summary>
		public ChatClient(IChatClientListener listener, ConnectionProtocol protocol)
		{
			this.listener = listener;
		}

		public bool CanChat { get { return state == ChatState.ConnectedToFrontEnd; } }

		public static void Reset()
		{
			channels.Clear();
			down = false;
		}

		/// <summary>
		/// appId and appVersion are ignored here; Photon Chat sends them when it authenticates.
		/// </summary>
		public bool Connect(string appId, string appVersion, AuthenticationValues authValues)
		{
			userId = authValues.UserId;
			state = ChatState.ConnectingToFrontEnd;
			bool reached = !down;
			incoming.Enqueue(() =>
			{
				state = reached ? ChatState.ConnectedToFrontEnd : ChatState.Disconnected;
				listener.OnChatStateChange(state);
				if (reached)
				{
					listener.OnConnected();
				}
				else
				{
					listener.OnDisconnected();
				}
			});
			return true;
		}

		public void Service()
		{
			for (int n = incoming.Count; n > 0; n--)
			{
				incoming.Dequeue()();
			}
		}

		public void Disconnect()
		{
			if (state == ChatState.Uninitialized || state == ChatState.Disconnected)
			{
				return;
			}
			foreach (Channel c in channels.Values)
			{
				c.subscribers.Remove(this);
			}
			state = ChatState.Disconnected;
			incoming.Clear();
			incoming.Enqueue(() =>
			{
				listener.OnChatStateChange(ChatState.Disconnected);
				listener.OnDisconnected();
			});
		}

		public bool Subscribe(string[] channelNames, int messagesFromHistory = 0)
		{
			if (!Ready("Subscribe"))
			{
				return false;
			}
			foreach (string name in channelNames)
			{
				Channel c;
				if (!channels.TryGetValue(name, out c))
				{
					channels[name] = c = new Channel();
				}
				if (!c.subscribers.Contains(this))
				{
					c.subscribers.Add(this);
				}
			}
			incoming.Enqueue(() => listener.OnSubscribed(channelNames, Array.ConvertAll(channelNames, x => true)));
			foreach (string name in channelNames)
			{
				Channel c = channels[name];
				int count = messagesFromHistory < 0 ? c.messages.Count : Math.Min(messagesFromHistory, c.messages.Count);
				if (count > 0)
				{
					string[] senders = c.senders.GetRange(c.senders.Count - count, count).ToArray();
					object[] messages = c.messages.GetRange(c.messages.Count - count, count).ToArray();
					incoming.Enqueue(() => listener.OnGetMessages(name, senders, messages));
				}
			}
			return true;
		}

		public bool Unsubscribe(string[] channelNames)
		{
			if (!Ready("Unsubscribe") || channelNames.Length == 0)
			{
				return false;
			}
			foreach (string name in channelNames)
			{
				Channel c;
				if (channels.TryGetValue(name, out c))
				{
					c.subscribers.Remove(this);
				}
			}
			incoming.Enqueue(() => listener.OnUnsubscribed(channelNames));
			return true;
		}

		public bool PublishMessage(string channelName, object message)
		{
			if (!Ready("PublishMessage"))
			{
				return false;
			}
			Channel c;
			if (!channels.TryGetValue(channelName, out c))
			{
				channels[channelName] = c = new Channel();
			}
			c.senders.Add(userId);
			c.messages.Add(message);
			string sender = userId;
			foreach (ChatClient client in c.subscribers)
			{
				ChatClient to = client;
				to.incoming.Enqueue(() => to.listener.OnGetMessages(channelName, new[] { sender }, new[] { message }));
			}
			return true;
		}

		/// <summary>
		/// The status argument is ignored, so no listener gets OnStatusUpdate; Photon Chat sends
		/// the status to the server for friends.
		/// </summary>
		public bool SetOnlineStatus(int status)
		{
			return Ready("SetOnlineStatus");
		}

		bool Ready(string operation)
		{
			if (!CanChat)
			{
				listener.DebugReturn(DebugLevel.ERROR, operation + " called while not connected to the front end server.");
			}
			return CanChat;
		}
	}
}
