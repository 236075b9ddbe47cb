/// <summary>
/// Byte-backed authentication providers numbered from 0 upward, with None set to 255.
/// </summary>
public enum CustomAuthenticationType : byte
{
    Custom = 0,
    Steam = 1,
    Facebook = 2,
    Oculus = 3,
    PlayStation = 4,
    Xbox = 5,
    None = 255
}
