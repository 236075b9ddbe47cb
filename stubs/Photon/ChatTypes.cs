// Stand-in for Photon Chat's listener interface and small types (not the library), with the two
// ExitGames.Client.Photon enums that the chat uses.
namespace ExitGames.Client.Photon
{
	public enum ConnectionProtocol { Tcp }

	public enum DebugLevel { ERROR }
}

namespace ExitGames.Client.Photon.Chat
{
	public interface IChatClientListener
	{
		void DebugReturn(DebugLevel level, string message);
		void OnDisconnected();
		void OnConnected();
		void OnChatStateChange(ChatState state);
		void OnGetMessages(string channelName, string[] senders, object[] messages);
		void OnSubscribed(string[] channels, bool[] results);
		void OnUnsubscribed(string[] channels);
	}

	public enum ChatState { Uninitialized, ConnectingToFrontEnd, ConnectedToFrontEnd, Disconnected }

	public static class ChatUserStatus
	{
		public const int Online = 2;
	}

	public class AuthenticationValues
	{
		public AuthenticationValues(string userId)
		{
			UserId = userId;
		}

		public string UserId { get; set; }
	}
}
