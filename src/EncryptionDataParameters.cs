/// <summary>Keys for the values of the encryption data dictionary.</summary>
public static class EncryptionDataParameters
{
    /// <summary>
    /// These byte values are the dictionary keys. Changing one changes which entry is read.
    /// </summary>
    public const byte Mode = 0;

    public const byte Secret1 = 1;

    public const byte Secret2 = 2;
}
