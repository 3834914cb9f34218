/*
 * Maps between the catch-all config enum and config instances held by ConfigServer, using the
 * enum's uint value as the instance uid.
 */
using BirdGameData.Core;
using WelteVikCore.Configuration;

namespace WelteVik.Generated;

public static class AnyConfigEnumExtensions
{
	// Get value by enum value
	
	public static Config Read(this AnyConfigEnum self)
	{
		var uid = (uint)self;
		return ConfigServer.Instance.GetInstance<Config>(uid);
	}

	
	/// <summary>
	/// True when the server returns an instance for the uid; Read passes back whatever the server
	/// gives, null included.
	/// </summary>
	public static bool HasValue(this AnyConfigEnum self)
	{
		var uid = (uint)self;
		var instance = ConfigServer.Instance.GetInstance<Config>(uid);
		return instance is not null;
	}	

	public static AnyConfigEnum UidAsEnum(this Config self)
	{
		return (AnyConfigEnum)self.Uid();
	}
}
