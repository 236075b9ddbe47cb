public static class Const
{
	public const string VERSION = "1.0";

	public const int bundleVersion = 1;

	public const string RateLinkAndroid = "market://details?id=com.example.tanks";

	// Photon ids: below 100 players, then bots, then the kaiju and the environment.
	public const byte KaijuId = 250;

	public const byte EnviromentPhotonId = 251;
}
