// Stand-in for the PlayFab SDK's PlayStream types (not the SDK) that src/PlayFab/PlayStreamModels/PlayStreamModels.cs
// names: the event base class and the enums it uses as field types, with a few plain members each.
namespace PlayFab.PlayStreamModels
{
	public abstract class PlayStreamEventBase
	{
	}

	public enum ContinentCode
	{
		AF,
		AN,
		AS,
		EU,
		NA,
		OC,
		SA
	}

	public enum PushNotificationPlatform
	{
		ApplePushNotificationService,
		GoogleCloudMessaging
	}

	public enum LoginIdentityProvider
	{
		Unknown,
		PlayFab,
		Custom,
		Facebook,
		IOSDevice,
		AndroidDevice
	}

	public enum MetricUnit
	{
		Value,
		Count,
		Percent,
		Milliseconds
	}

	public enum AlertLevel
	{
		Warn,
		Alert,
		Critical
	}

	public enum AlertStates
	{
		Triggered,
		Recovered,
		ManuallyClosed
	}

	public enum Region
	{
		USCentral,
		USEast,
		EUWest,
		Singapore,
		Japan
	}

	public enum NewsStatus
	{
		None,
		Unpublished,
		Published,
		Archived
	}

	public enum StatisticResetIntervalOption
	{
		Never,
		Hour,
		Day,
		Week,
		Month
	}
}
