/// <summary>
/// Encryption modes for Photon connections.
/// </summary>
public enum EncryptionMode
{ 
    /// <summary>Encrypts only the payload.</summary>
    PayloadEncryption,                                              
    /// <summary>Encrypts whole datagrams.</summary>
    DatagramEncryption = 10
};
