/*
 * Telemetry event cheat_used holding a command and its user-entered argument tokens, which
 * InvokedString joins back into one command line.
 */
namespace BirdGameData.Telemetry;

using System.Linq;
using Newtonsoft.Json;
using WelteVikCore.Configuration;
using WelteVikCore.Telemetry;

[SerializedTypeId("cheat_used")]
public class TelemetryEventCheatUsed : TelemetryEvent
{
	public TelemetryEventCheatUsed() {}
	
    public TelemetryEventCheatUsed(string command)
    {
        Command = command;
    }

    public TelemetryEventCheatUsed(string command, WelteVikCore.ArgumentParsing.PositionalArgumentList args)
    {
        Command = command;
		// Only the tokens the user entered are kept, copied into an array.
		Args = args.GetUserEnteredTokens().ToArray();
    }

	/// <summary>
	/// Joins with spaces: command "give" with args ["seed", "3"] gives "give seed 3"; with no args
	/// the result is "give " with a trailing space.
	/// </summary>
	public string InvokedString()
	{
		return Command + " " + string.Join(" ", Args);
	}

	[JsonProperty("command")]
	public string Command = string.Empty;

	[JsonProperty("args")]
	public string[] Args = System.Array.Empty<string>();
}
