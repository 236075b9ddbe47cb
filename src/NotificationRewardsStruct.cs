/// <summary>
/// A serializable struct with no fields, so it carries no data.
/// </summary>
[System.Serializable]
public struct NotificationRewardsStruct
{
}
