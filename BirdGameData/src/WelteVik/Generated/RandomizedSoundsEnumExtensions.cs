/*
 * Converts between RandomizedSoundsEnum values and RandomizedSounds config instances held by
 * ConfigServer, keyed by the enum's uint value, with a fallback that builds a blank instance when
 * none is found.
 */
using BirdGameData.Core;
using WelteVikCore.Configuration;

namespace WelteVik.Generated;

public static class RandomizedSoundsEnumExtensions
{
	// Get value by enum value
	
	public static RandomizedSounds Read(this RandomizedSoundsEnum self)
	{
		var uid = (uint)self;
		return ConfigServer.Instance.GetInstance<RandomizedSounds>(uid);
	}

	
	public static bool HasValue(this RandomizedSoundsEnum self)
	{
		var uid = (uint)self;
		var instance = ConfigServer.Instance.GetInstance<RandomizedSounds>(uid);
		return instance is not null;
	}		

	public static RandomizedSoundsEnum UidAsEnum(this RandomizedSounds self)
	{
		return (RandomizedSoundsEnum)self.Uid();
	}

	/// <summary>
	/// Never returns null: a missing uid yields a new instance whose InstanceId is 0, and a found
	/// one is returned as stored.
	/// </summary>
	public static RandomizedSounds ReadOrDefault(this RandomizedSoundsEnum self)
	{
		var uid = (uint)self;
		var instance = ConfigServer.Instance.GetInstance<RandomizedSounds>(uid);
		if(instance is null)
		{
			var defaultInstance = new RandomizedSounds();
			// The with-expression copies InstanceInfo with only InstanceId changed to 0, then
			// assigns the copy back.
			defaultInstance.InstanceInfo = defaultInstance.InstanceInfo with { InstanceId = 0 };
			return defaultInstance;
		}
		return instance;
	}
}
