/*
 * Mirrors Steam lobby metadata into a typed snapshot, covering members tagged SteamLobbyField on
 * this class and on its LobbySettings object. LobbyFields finds those members by reflection and
 * pairs each attribute key with getter and setter closures. On the host, CreateHostLobbyData sets
 * the owner, version and location, then HostUpload writes every value as a string.
 * HostUploadLobbySettings later swaps in the settings and uploads again. On a client,
 * CreateRemoteLobbyData reads each key and converts it back by the member's type; owner and member
 * count are read once in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using BirdGameData.Core;
using BirdGameData.Serialization;
using Godot;
using Godot.Collections;
using GodotSteam;
using WelteVikCore.Core;
using WelteVikGodot.Core;
using Array = Godot.Collections.Array;

namespace BirdGame.Core;

/// <summary>
/// During RealmCreation we build this guy and pass it to the host and client, rather than building LobbyIntermittent on both ourselves
/// </summary>
public class SteamLobbySnapshot
{
	/// <summary>
	/// Yields this class's tagged members before those of LobbySettings. Each key is the
	/// attribute's Name, not the member name. Enumeration is lazy, so every caller repeats the
	/// reflection.
	/// </summary>
	private IEnumerable<(string key, Func<object?> get, Action<object?> set, Type type)> LobbyFields()
	{
		foreach (var member in Reflection.GetAllMembersInTypeWithAttribute<SteamLobbyField>(typeof(SteamLobbySnapshot)))
		{
			var info = new FieldOrPropertyInfo(member);

			if (member.GetCustomAttributes(false).FirstOrDefault(a => a is SteamLobbyField) is not SteamLobbyField steamLobbyField)
			{
				LocalClient.Error($"Could not get lobby field attribute from {info.MemberInfo.Name}, this shouldn't have been possible");
				continue;
			}

			var variableName = steamLobbyField.Name;
			yield return (
				variableName,
				() => info.GetValue(this),
				x => info.SetValue(this, x),
				info.AssociatedType());
		}

		foreach (var member in Reflection.GetAllMembersInTypeWithAttribute<SteamLobbyField>(typeof(LobbySettings)))
		{
			var info = new FieldOrPropertyInfo(member);

			if (member.GetCustomAttributes(false).FirstOrDefault(a => a is SteamLobbyField) is not SteamLobbyField steamLobbyField)
			{
				LocalClient.Error($"Could not get lobby field attribute from {info.MemberInfo.Name}, this shouldn't have been possible");
				continue;
			}

			var variableName = steamLobbyField.Name;
			// The closures read the LobbySettings field only when invoked, so after
			// HostUploadLobbySettings replaces it they act on the new object.
			yield return (
				variableName,
				() => info.GetValue(LobbySettings),
				x => info.SetValue(LobbySettings, x),
				info.AssociatedType());
		}
	}

	public LobbySettings LobbySettings = new();

	[SteamLobbyField("name")]
	public string OwnerName { get; private init; } = "???";

	[SteamLobbyField("version")]
	public string VersionString { get; private init; } = "unknown";

	[SteamLobbyField("location")]
	public string LobbyLocationString { get; init; } = "unknown";

	private SteamLobbySnapshot(ulong lobbyId)
	{
		LobbyId = lobbyId;
		Owner = Steam.GetLobbyOwner(lobbyId);
		PlayerCount = Steam.GetNumLobbyMembers(lobbyId);
	}

	public ulong LobbyId { get; }

	public ulong Owner { get; }

	public int EstimatedPing
	{
		get
		{
			var locationIdBytes = SteamWrapper.Instance.LobbyLocationBytes(LobbyLocationString);
			// An empty byte array means there is no usable location, so 0 is returned without
			// asking Steam.
			return (locationIdBytes.Length == 0)
				? 0
				: Steam.EstimatePingTimeFromLocalHost(locationIdBytes);
		}
	}

	public bool IsOwnedByMe { get; private init; }

	public int PlayerCount { get; }

	public static SteamLobbySnapshot CreateRemoteLobbyData(ulong lobbyId)
	{
		SteamLobbySnapshot snapshot = new(lobbyId);
		snapshot.ClientDownload();
		return snapshot;
	}

	public static SteamLobbySnapshot CreateHostLobbyData(ulong lobbyId)
	{
		// Init-only members can only be set in this initializer, which is why the host's identity
		// is filled in before the first upload.
		SteamLobbySnapshot snapshot = new(lobbyId)
		{
			IsOwnedByMe = true,
			LobbyLocationString = SteamWrapper.Instance.GetLocalLobbyLocationString(),
			VersionString = VersionManager.GetVersion().NetworkString(),
			OwnerName = Steam.GetPersonaName()
		};
		// Don't store the settings just yet, they come later.
		snapshot.HostUpload();
		return snapshot;
	}

	public void HostUpload()
	{
		foreach (var (key, get, _, _) in LobbyFields())
		{
			var value = get();

			var valueByString = ConvertValueToString(value);
			// An empty key is skipped rather than passed to SetLobbyData.
			if (string.IsNullOrEmpty(key))
			{
				LocalClient.Error("Skipping key because it's an empty string, this will crash steam!");
				continue;
			}

			var result = Steam.SetLobbyData(LobbyId, key, valueByString);
			LocalClient.Print($"Writing lobby data: {key} -> {valueByString}");
			// A failed write is only logged, and the remaining keys are still written.
			if (!result)
				LocalClient.Error($"Failed to write lobby data: {key} -> {valueByString}");
		}
	}

	private void ClientDownload()
	{
		foreach (var (key, _, set, type) in LobbyFields())
		{
			var valueByString = Steam.GetLobbyData(LobbyId, key);
			var value = ConvertFromString(type, valueByString);
			set(value);
		}
	}

	private object? ConvertFromString(Type? fieldType, string valueAsString)
	{
		// Bools travel as "1" or "0", matching ConvertValueToString, so any other text, including
		// empty, reads as false.
		if (fieldType == typeof(bool))
		{
			return valueAsString == "1";
		}

		if (fieldType == typeof(int))
		{
			if (long.TryParse(valueAsString, out var result))
			{
				return result;
			}
		}

		// Enums are uploaded as their underlying number, for example "2", and Enum.TryParse
		// accepts that numeric text as well as member names.
		if (fieldType != null && fieldType.IsEnum)
		{
			if (Enum.TryParse(fieldType, valueAsString, out var theEnum))
			{
				return theEnum;
			}
			else
			{
				LocalClient.Error($"Failed to parse {valueAsString} as enum {fieldType.Name}, using 0");
				return 0;
			}
		}

		if (fieldType == typeof(string))
		{
			return valueAsString;
		}

		// Reached for types other than bool, int, enum and string, and also for an int whose text
		// does not parse. The exception aborts ClientDownload and so CreateRemoteLobbyData.
		throw new Exception($"Unsupported type, lobby data doesn't know how to deserialize: {fieldType}");
	}

	private string ConvertValueToString(object? o)
	{
		if (o is null)
		{
			LocalClient.Error("Attempted to stringify a null, probably not what we wanted.");
			// A null value is uploaded as the literal text "null".
			return "null";
		}

		if (o is bool b1)
		{
			return b1 ? "1" : "0";
		}

		if (o is Enum enumValue)
		{
			// GetTypeCode names the enum's underlying integral type, so ChangeType yields the
			// plain number rather than the member name.
			var typeCode = enumValue.GetTypeCode();
			return Convert.ChangeType(o, typeCode).ToString()!;
		}

		return o.ToString()!;
	}

	/// <summary>
	/// Every key is rewritten here, including the snapshot's own fields, not just the settings.
	/// </summary>
	public void HostUploadLobbySettings(LobbySettings settings)
	{
		LocalClient.Print($"Lobby Settings added to host's lobby: {settings}");
		LobbySettings = settings;
		HostUpload();
	}

	public override string ToString()
	{
		StringBuilder sb = new();
		foreach (var (key, get, _, type) in LobbyFields())
		{
			// Writes one line per key, in LobbyFields order.
			sb.AppendLine($"{key}:{type?.Name} = {get()}");
		}

		return sb.ToString();
	}
}

public static class SteamLobbyExtensions
{
	public static bool MatchesLocalVersion(this SteamLobbySnapshot? lobby)
	{
		// For a null lobby the left side is null, so the result is false unless NetworkString also
		// returns null.
		return lobby?.VersionString == VersionManager.GetVersion().NetworkString();
	}
}
