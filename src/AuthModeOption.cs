/// <summary>
/// Authentication modes, valued 0 to 2 in declaration order.
/// </summary>
public enum AuthModeOption
{
    Auth,
    AuthOnce,
    AuthOnceWss
}
