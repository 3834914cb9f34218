/*
 * Reads Rarity configs from ConfigServer by casting the enum to its uint uid, and converts an
 * instance back to the enum through its Uid.
 */
using BirdGameData.Core;
using WelteVikCore.Configuration;

namespace WelteVik.Generated;

public static class RarityEnumExtensions
{
	// Get value by enum value
	
	public static Rarity Read(this RarityEnum self)
	{
		var uid = (uint)self;
		return ConfigServer.Instance.GetInstance<Rarity>(uid);
	}

	
	public static bool HasValue(this RarityEnum self)
	{
		var uid = (uint)self;
		var instance = ConfigServer.Instance.GetInstance<Rarity>(uid);
		return instance is not null;
	}		

	public static RarityEnum UidAsEnum(this Rarity self)
	{
		return (RarityEnum)self.Uid();
	}

	/// <summary>
	/// Falls back to a new Rarity with InstanceId set to 0 when the server has nothing for the uid;
	/// otherwise returns the stored instance.
	/// </summary>
	public static Rarity ReadOrDefault(this RarityEnum self)
	{
		var uid = (uint)self;
		var instance = ConfigServer.Instance.GetInstance<Rarity>(uid);
		if(instance is null)
		{
			var defaultInstance = new Rarity();
			defaultInstance.InstanceInfo = defaultInstance.InstanceInfo with { InstanceId = 0 };
			return defaultInstance;
		}
		return instance;
	}
}
