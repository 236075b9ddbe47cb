// Stand-in for the PlayFab client SDK's PlayFabClientAPI (not the SDK): ExecuteCloudScript runs, at once,
// the handler that a test or the host registered for the function name; nothing goes over the network.
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PlayFab.ClientModels;

namespace PlayFab
{
	public static class PlayFabClientAPI
	{
		private static readonly Dictionary<string, Func<object, object>> cloudScripts = new Dictionary<string, Func<object, object>>();

		private static readonly JsonSerializer resultSerializer = JsonSerializer.Create(new JsonSerializerSettings
		{
			Converters = { new ObscuredJsonConverter() }
		});

		// The handler takes the request's FunctionParameter and returns the function's result (null for
		// none; a string is a JSON string, so a JSON text comes back as that text). A handler that throws
		// answers the error callback with the exception's message. A null handler removes the function.
		public static void RegisterCloudScript(string functionName, Func<object, object> handler)
		{
			if (handler == null)
				cloudScripts.Remove(functionName);
			else
				cloudScripts[functionName] = handler;
		}

		public static void ExecuteCloudScript(ExecuteCloudScriptRequest request, Action<ExecuteCloudScriptResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			Func<object, object> handler;
			if (request.FunctionName == null || !cloudScripts.TryGetValue(request.FunctionName, out handler))
			{
				if (errorCallback != null)
					errorCallback(new PlayFabError { ErrorMessage = "The cloud script function \"" + request.FunctionName + "\" does not exist." });
				return;
			}

			JToken functionResult;
			try
			{
				object value = handler(request.FunctionParameter);
				functionResult = value == null ? null : JToken.FromObject(value, resultSerializer);
			}
			catch (Exception e)
			{
				if (errorCallback != null)
					errorCallback(new PlayFabError { ErrorMessage = e.Message });
				return;
			}

			if (resultCallback != null)
				resultCallback(new ExecuteCloudScriptResult { FunctionResult = functionResult });
		}
	}
}
