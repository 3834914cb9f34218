// Replaces the studio framework: JSON reading that logs a failure instead of throwing.
using System;
using Newtonsoft.Json;
using WelteVikGodot.Core;

namespace WelteVikCore.Core;

public static partial class JsonHelpers
{
    /// <summary>default(T) when the text is not valid JSON for T; the failure is logged as an error.</summary>
    public static T? DeserializeSafe<T>(string json)
    {
        try
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
        catch (Exception e)
        {
            LocalClient.Error($"Failed to parse json as {typeof(T).Name}: {e.Message}");
            return default;
        }
    }
}
