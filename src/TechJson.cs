/// <summary>
/// Serializable struct with no fields, so it serializes to an empty object.
/// </summary>
[System.Serializable]
public struct TechJson
{
}
