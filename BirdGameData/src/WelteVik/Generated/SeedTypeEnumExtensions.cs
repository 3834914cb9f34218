/*
 * Looks up SeedType configs in ConfigServer by the enum's uint value, checks for their presence,
 * and maps an instance back to its enum value.
 */
using BirdGameData.Core;
using WelteVikCore.Configuration;

namespace WelteVik.Generated;

public static class SeedTypeEnumExtensions
{
	// Get value by enum value
	
	public static SeedType Read(this SeedTypeEnum self)
	{
		var uid = (uint)self;
		return ConfigServer.Instance.GetInstance<SeedType>(uid);
	}

	
	public static bool HasValue(this SeedTypeEnum self)
	{
		var uid = (uint)self;
		var instance = ConfigServer.Instance.GetInstance<SeedType>(uid);
		return instance is not null;
	}		

	/// <summary>
	/// Inverse of Read: the instance's uid cast back to the enum.
	/// </summary>
	public static SeedTypeEnum UidAsEnum(this SeedType self)
	{
		return (SeedTypeEnum)self.Uid();
	}

	/// <summary>
	/// Always returns an instance: a missing uid gives a new SeedType whose InstanceId is 0.
	/// </summary>
	public static SeedType ReadOrDefault(this SeedTypeEnum self)
	{
		var uid = (uint)self;
		var instance = ConfigServer.Instance.GetInstance<SeedType>(uid);
		if(instance is null)
		{
			var defaultInstance = new SeedType();
			defaultInstance.InstanceInfo = defaultInstance.InstanceInfo with { InstanceId = 0 };
			return defaultInstance;
		}
		return instance;
	}
}
