/*
 * Identifies achievements by fixed unsigned 32-bit uids, with zero meaning no achievement. The
 * members after the summary are aliases that reuse an existing uid, so several names share one
 * value.
 */
namespace WelteVik.Generated;

public enum AchievementEnum : uint
{
	AllBinocularUpgrades = 2236639305U,
	AllCameraUpgrades = 2710408913U,
	AllPointsOfInterest = 1968420324U,
	EquipAllCosmetics = 915274494U,
	FallDamage = 1427956114U,
	FeedBirds = 3660179500U,
	FirstStar = 1869803763U,
	GooseLakeAllPoses = 1098905647U,
	GooseLakeAllPoses3Stars = 2723040130U,
	GooseLakeAllShinies = 675806685U,
	GooseLakeOneBirdEachBiome = 1185110480U,
	GooseLakeOneOfEachBird = 495896994U,
	None = 0U,
	PictureOfAFriend = 508379466U,
	PlayWithFriend = 2486499531U,
	PrettyMeta = 3628429022U,
	SavePhoto = 3041034567U,
	SpamPhotos = 1451312997U,
	SpamWhistle = 3229376517U,
	TwoBirdsOppositeSex = 3229477897U,
	TwoBirdsSameSpecies = 1399543896U,
	/// <summary>
	/// Names the game's code uses for the achievements above (same uids).
	/// </summary>
	Camerahog = SpamPhotos,
	EarnScreenshot = SavePhoto,
	/// <summary>
	/// PrintPhoto, EarnScreenshot and SavePhoto share one value, so a stored value cannot tell
	/// which name was used.
	/// </summary>
	PrintPhoto = SavePhoto,
	Falling = FallDamage,
	FeedABird = FeedBirds,
	FirstGuidebookStar = FirstStar,
	ForYouInMyUnsubscevable = PlayWithFriend,
	PlayMultiplayer = PlayWithFriend,
	WhistleAbuse = SpamWhistle,
	/// <summary>
	/// Invalid and None are both zero, which is also the default value of an unset field.
	/// </summary>
	Invalid = None,
}
