// Stand-in for the PlayFab SDK's PlayStream types (not the SDK) that src/PlayFab/PlayStreamModels/PlayStreamModels.cs
// names: the event base class and the enums it uses as field types.
namespace PlayFab.PlayStreamModels
{
	public abstract class PlayStreamEventBase
	{
	}

	public enum ContinentCode
	{
	}

	public enum PushNotificationPlatform
	{
	}

	public enum LoginIdentityProvider
	{
	}

	public enum MetricUnit
	{
	}

	public enum AlertLevel
	{
	}

	public enum AlertStates
	{
	}

	public enum Region
	{
	}

	public enum NewsStatus
	{
	}

	public enum StatisticResetIntervalOption
	{
	}
}
