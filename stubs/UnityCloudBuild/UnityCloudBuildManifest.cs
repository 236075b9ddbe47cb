// Stand-in for the manifest class that Unity Cloud Build generates (not the service's code): a build
// made outside the cloud build has no manifest, so Load answers null.
public class UnityCloudBuildManifest
{
	public string buildNumber;

	public static UnityCloudBuildManifest Load()
	{
		return null;
	}
}
