// Stand-in for the PlayFab client SDK's models (not the SDK): the cloud script request, its result and
// the error, with the members that the game reads and writes.
namespace PlayFab.ClientModels
{
	public class ExecuteCloudScriptRequest
	{
		public string FunctionName;
		public object FunctionParameter;
	}

	public class ExecuteCloudScriptResult
	{
		// A Newtonsoft JToken (null when the function returned nothing): ToString() gives its JSON.
		public object FunctionResult;
	}

	public class PlayFabError
	{
		public string ErrorMessage;
	}
}
