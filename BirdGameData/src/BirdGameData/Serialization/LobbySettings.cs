/*
 * Turns the lobby settings marked with DynamicSetting into a flat string dictionary and reads them
 * back. Both ToStringDictionary and Populate find members through the same reflection helper and
 * build each key as "settings." plus the member name, so a dictionary written by one can be read
 * by the other. Bools travel as "true" or "false", ints and enums as decimal text, and strings
 * unchanged.
 */
using System.Collections.Generic;
using System.Reflection;
using BirdGameData.Serialization;
using Godot;
using GodotSteam;
using Newtonsoft.Json;
using WelteVik;
using WelteVik.Generated;
using WelteVikCore.Core;
using WelteVikGodot.Core;

namespace BirdGameData.Serialization;

public record LobbySettings : SettingsBlob
{
	protected override Type EqualityContract => typeof(LobbySettings);

	[JsonProperty("lobby_mode")]
	[DynamicSetting(SettingsCategoryType.General, LocalizationTableIds.lobby_settings__lobby_access, LocalizationTableIds.None)]
	[SteamLobbyField("settings.LobbyMode")]
	public LobbyMode LobbyMode { get; set; } = LobbyMode.FriendsCanJoin;

	[JsonProperty("voice")]
	[DynamicSetting(SettingsCategoryType.General, LocalizationTableIds.lobby_settings__voice_chat, LocalizationTableIds.None)]
	[SteamLobbyField("settings.EnableVoiceChat")]
	public bool EnableVoiceChat { get; set; } = true;

	[JsonProperty("bird_poop")]
	[DynamicSetting(SettingsCategoryType.General, LocalizationTableIds.lobby_settings__allow_bird_poop, LocalizationTableIds.None)]
	[SteamLobbyField("settings.EnableBirdPoop")]
	public bool EnableBirdPoop { get; set; } = true;

	[JsonProperty("shinies")]
	[DynamicSetting(SettingsCategoryType.General, LocalizationTableIds.lobby_settings__allow_shiny_birds, LocalizationTableIds.None)]
	[SteamLobbyField("settings.EnableShinyBirds")]
	public bool EnableShinyBirds { get; set; } = true;
	
	[JsonProperty("biome_progression_mode")]
	[DynamicSetting(SettingsCategoryType.General, LocalizationTableIds.lobby_settings__progression, LocalizationTableIds.None)]
	[SteamLobbyField("settings.BiomeProgressionMode")]
	public BiomeProgressionMode BiomeProgressionMode { get; set; } = BiomeProgressionMode.GLOBAL;

	/// <summary>
	/// Every key matches the SteamLobbyField name on its property, for example
	/// "settings.LobbyMode".
	/// </summary>
	public Dictionary<string, string> ToStringDictionary()
	{
	    var allMembers = WelteVikCore.Core.Reflection.GetAllMembersInTypeWithAttribute<DynamicSettingAttribute>(typeof(LobbySettings));
	    Dictionary<string, string> output = new();
	    foreach (var member in allMembers)
	    {
		    output["settings." + member.Name] = GetStringValueFromMember(member);
	    }
	    return output;
	}
	
	/// <summary>
	/// Reads the member's value from this instance and checks its type in order; the first match
	/// decides the text.
	/// </summary>
	private string GetStringValueFromMember(MemberInfo member)
	{
		var wrapped = new FieldOrPropertyInfo(member);
		object? value = wrapped.GetValue(this);
		if (value is null)
		{
			return "null";
		}

		if (value is bool asBool)
		{
			return asBool ? "true" : "false";
		}

		if (value is int asInt)
		{
			return asInt.ToString();
		}
		
		// Enums are written as their numeric value, so a value stored as 2 is sent as "2" and not
		// as the enum name.
		if (value.GetType().IsEnum)
		{
			return ((int)value).ToString();
		}

		if (value is string asString)
		{
			return asString;
		}

		// Any other member type stops the whole encoding instead of being skipped.
		throw new Exception($"Unable to encode {member.Name} ({wrapped.AssociatedType()?.Name}) into lobby data: {value}");
	}
	
	/// <summary>
	/// getLobbyDataValue receives the same "settings."-prefixed keys that ToStringDictionary
	/// writes.
	/// </summary>
	public void Populate(Func<string, string> getLobbyDataValue)
	{
		var allMembers = WelteVikCore.Core.Reflection.GetAllMembersInTypeWithAttribute<DynamicSettingAttribute>(typeof(LobbySettings));
		foreach (var member in allMembers)
		{
			var value = getLobbyDataValue("settings." + member.Name);
			var wrapped = new FieldOrPropertyInfo(member);
			var type = wrapped.AssociatedType();
			if (type == typeof(bool))
			{
				// Only the exact text "true" sets true; any other text gives false.
				wrapped.SetValue(this, value == "true");
			}
			else if (type == typeof(int))
			{
				if (long.TryParse(value, out var longValue))
				{
					wrapped.SetValue(this, longValue);
				}
			}
			else if (type?.IsEnum == true && Enum.TryParse(type, value, out var enumValue))
			{
				wrapped.SetValue(this, enumValue);
			}
			else if (type == typeof(string))
			{
				wrapped.SetValue(this, value);
			}
			else
			{
				// A member that cannot be decoded is logged and keeps its current value, and the
				// loop goes on.
				LocalClient.Error("Could not decode " + type?.Name + " " + value);
			}
		}
	}
}
