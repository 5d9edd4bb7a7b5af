// Stand-in for the PlayFab SDK's JSON object (PlayFab.Json.JsonObject): the object a cloud-script function returns, read by key.
using System.Collections.Generic;

namespace PlayFab.Json
{
    public class JsonObject : Dictionary<string, object>
    {
    }
}
