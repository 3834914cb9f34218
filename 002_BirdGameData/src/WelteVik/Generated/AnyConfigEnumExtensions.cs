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

	
	public static bool HasValue(this AnyConfigEnum self)
	{
		var uid = (uint)self;
		var instance = ConfigServer.Instance.GetInstance<Config>(uid);
		return instance is not null;
	}	

	/// <summary>
	/// Reads the config as T. On a miss, or when the uid belongs to another type, returns a fresh T
	/// with InstanceId 0 rather than null.
	/// </summary>
	public static T ReadOrDefault<T>(this AnyConfigEnum self) where T : Config
	{
		var uid = (uint)self;
		var config = ConfigServer.Instance.GetInstance<T>(uid);
		if (config is null)
		{
			config = Activator.CreateInstance<T>();
			ConfigInstanceInfo instanceInfo = config.InstanceInfo;
			instanceInfo.InstanceId = 0;
			config.InstanceInfo = instanceInfo;
		}
		return config;
	}

	/// <summary>
	/// Any config's uid can be turned into AnyConfigEnum.
	/// </summary>
	public static AnyConfigEnum UidAsEnum(this Config self)
	{
		return (AnyConfigEnum)self.Uid();
	}
}
