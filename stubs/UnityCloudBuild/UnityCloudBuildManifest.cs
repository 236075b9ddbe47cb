public class UnityCloudBuildManifest
{
	public string buildNumber;

	// Not built by the cloud build service, so there is no manifest.
	public static UnityCloudBuildManifest Load()
	{
		return null;
	}
}
