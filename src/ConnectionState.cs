/// <summary>
/// Connection states, numbered 0 to 4 in declaration order, with Disconnected first.
/// </summary>
public enum ConnectionState
{
    Disconnected,
    Connecting,
    Connected,
    Disconnecting,
    InitializingApplication
}
