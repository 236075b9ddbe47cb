// Stand-in for PlayFab SDK namespaces (not the SDK) that src imports and takes nothing from:
// PlayStreamModels.cs imports Public, Internal and SharedModels; UIHelpRequest.cs imports Json.
namespace PlayFab.Public
{
}

namespace PlayFab.Internal
{
}

namespace PlayFab.SharedModels
{
}

namespace PlayFab.Json
{
}
