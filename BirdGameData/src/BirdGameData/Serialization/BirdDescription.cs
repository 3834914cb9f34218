/*
 * Holds the metadata of one bird photo and turns it into ratings. Fields serialize to JSON under
 * Newtonsoft property names, and the bird's center, head and feet are stored as screen percents.
 * Size and center ratings come from those percents and are cached in two private serialized
 * fields. StarRating uses those cached ratings and picks its algorithm by FormatVersion. The pose
 * adds to the stars and maps to a guidebook view, while the screen-position helpers map the stored
 * percents back to pixels.
 */
using System;
using BirdGameData.Core;
using Godot;
using Newtonsoft.Json;
using WelteVik.Generated;
using WelteVikGodot.Core;

namespace BirdGameData.Serialization
{
	public record struct BirdDescription
	{
		/// <summary>
		/// Unversioned records are rated with StarAlgorithm1 and skip the in-frame check in
		/// IsInFrame; CURRENT_VERSION is an alias with the same value as HasFeetAndHeadPercents.
		/// </summary>
		public enum FormatVersion
		{
			Unversioned,
			HasFeetAndHeadPercents,
			CURRENT_VERSION = HasFeetAndHeadPercents
		}

		/// <summary>
		/// The rating caches are not parameters and start null, so both ratings are computed on
		/// first use.
		/// </summary>
		public BirdDescription(FormatVersion Version,
			BirdSpeciesEnum Species, BirdAnimation Animation,
			bool IsFlying,
			Vector3 BirdGlobalPosition, bool IsLifer, BirdPose Pose,
			bool IsShiny, bool IsFirstShiny,
			Vector2 CenterScreenPercent, Vector2 FeetPositionPercent, Vector2 HeadPositionPercent,
			BirdInstanceId BirdInstanceId, int RepeatCount,
			bool HasAtLeastOneEntryInGuidebook = false
		)
		{
			this.Version = Version;
			this.Species = Species;
			this.Animation = Animation;
			this.IsFlying = IsFlying;
			this.BirdGlobalPosition = BirdGlobalPosition;
			this.IsLifer = IsLifer;
			this.Pose = Pose;
			this.IsShiny = IsShiny;
			this.IsFirstShiny = IsFirstShiny;
			this.CenterScreenPercent = CenterScreenPercent;
			this.FeetPositionPercent = FeetPositionPercent;
			this.HeadPositionPercent = HeadPositionPercent;
			this.BirdInstanceId = BirdInstanceId;
			this.RepeatCount = RepeatCount;
			this.HasAtLeastOneEntryInGuidebook = HasAtLeastOneEntryInGuidebook;
		}

		[JsonProperty("version")] public FormatVersion Version { get; set; }
		[JsonProperty("bird_species")] public BirdSpeciesEnum Species { get; set; }
		[JsonProperty("animation_state")] public BirdAnimation Animation { get; set; }
		[JsonProperty("is_flying")] public bool IsFlying { get; set; }
		[JsonProperty("bird_position")] public Vector3 BirdGlobalPosition { get; set; }
		[JsonProperty("is_lifer")] public bool IsLifer { get; set; }
		[JsonProperty("pose")] public BirdPose Pose { get; set; }
		[JsonProperty("is_shiny")] public bool IsShiny { get; set; }
		[JsonProperty("is_first_shiny")] public bool IsFirstShiny { get; set; }

		[JsonProperty("center_position_percent")]
		public Vector2 CenterScreenPercent { get; set; }

		[JsonProperty("feet_position_percent")]
		public Vector2 FeetPositionPercent { get; set; }

		[JsonProperty("head_position_percent")]
		public Vector2 HeadPositionPercent { get; set; }

		[JsonProperty("bird_instance_id")]
		public BirdInstanceId BirdInstanceId { get; set; }

		[JsonProperty("repeat_count")]
		public int RepeatCount { get; set; }

		/// <summary>
		/// Whether the species already had a guidebook photo when this bird was seen.
		/// </summary>
		[JsonProperty("has_guidebook_entry")]
		public bool HasAtLeastOneEntryInGuidebook { get; set; }

		/// <summary>
		/// Caches for CalculateCenterRating and CalculateSizeRating, null until first computed;
		/// because they are serialized, a loaded record that carries a value reuses it instead of
		/// recomputing from the percents. The cache is written into this struct, so a call on a
		/// copy leaves the original uncached.
		/// </summary>
		[JsonProperty("center_rating")] private float? _savedCenterRating;
		[JsonProperty("size_rating")] private float? _savedSizeRating;

		public float CalculateFramingRating()
		{
			// Rect2.Contains counts 0 as inside and 1 as outside on each axis; e.g. head at (0.5,
			// -0.1) with feet and center inside gives 2/3.
			var rect = new Rect2(Vector2.Zero, Vector2.One);
			return ((rect.Contains(HeadPositionPercent) ? 1 : 0) +
			        (rect.Contains(FeetPositionPercent) ? 1 : 0) +
			        (rect.Contains(CenterScreenPercent) ? 1 : 0)
			       ) / 3f;
		}

		public float CalculateOnScreenHeightPercent()
		{
			// Head-to-feet distance, scaled by 1 plus the species' offset for the current
			// animation; head (0.5, 0.3) and feet (0.5, 0.6) with offset 0 give 0.3.
			var sizeMultiplier = 1 + Species.ReadOrDefault().Dimensions.GetSizeMultiplierOffset(Animation);
			return (FeetPositionPercent - HeadPositionPercent).Length() * sizeMultiplier;
		}

		public float CalculateSizeRating()
		{
			// A height of 0.45 of the screen rates 1, so the 0.3 example gives about 0.667; the
			// result is not clamped here.
			return _savedSizeRating ??= (CalculateOnScreenHeightPercent() / .45f);
		}

		/// <returns>1.2 at screen center, 1 at .1 from it, about 0 at the corners of the screen</returns>
		public float CalculateCenterRating()
		{
			// Equals 1.2 minus twice the distance from (0.5, 0.5), with no clamp, so points more
			// than 0.6 from the middle give negative values.
			return _savedCenterRating ??=
				(CenterScreenPercent - new Vector2(.5f, .5f)).Length() switch
				{
					var realDistance => (realDistance - .1f) * -2 + 1,
				};
		}

		public GuidebookPose CalculateGuidebookPose()
		{
			// Flying is checked first, so a flying bird is InFlight whatever its body direction.
			if (IsFlying)
				return GuidebookPose.InFlight;

			// A non-flying bird in the Above pose is logged as an error and still counted as in
			// flight.
			if (Pose.BodyDirection == BirdPoseType.Above)
			{
				// I'm pretty sure this isn't supposed to happen but is occasionally happening
				//  so lets log an error here
				LocalClient.Error("Bird was not flying but was in Above pose, so we count it as flying");
				return GuidebookPose.InFlight;
			}

			return Pose.BodyDirection switch
			{
				BirdPoseType.Left or BirdPoseType.Right => GuidebookPose.PerchedSideView,
				BirdPoseType.Towards => GuidebookPose.PerchFrontView,
				BirdPoseType.Away => GuidebookPose.PerchBehindView,
				_ => GuidebookPose.Unknown
			};
		}

		/// <summary>
		/// A size rating of 0.05 means a head-to-feet height of about 0.0225 of the screen.
		/// </summary>
		public bool QualifiesForPhoto() => CalculateSizeRating() >= .05 && IsInFrame(CenterScreenPercent);

		/// <summary>
		/// Unversioned records pass unconditionally; otherwise both axes must lie strictly between
		/// 0 and 1, so a point exactly on an edge fails.
		/// </summary>
		private bool IsInFrame(Vector2 percent) =>
			Version == FormatVersion.Unversioned
			|| percent.X is > 0 and < 1 && percent.Y is > 0 and < 1;

		/// <summary>
		///  -1 invalid, 0 for 1 star, 1 for 2 stars, 2 for 3 stars
		/// </summary>
		public int StarRating(bool shouldLogDetails = false)
		{
			int result;
			if (Version == FormatVersion.Unversioned)
			{
				if (shouldLogDetails) LocalClient.Print("This is an old photo, using the old rating system");
				result = StarAlgorithm1();
			}
			else
			{
				result = StarAlgorithm2(shouldLogDetails);
			}

			// Clamping keeps results in 0..3. StarAlgorithm1 can drop below 0, and it can exceed 3
			// when its early return is skipped: size 1.2 with center 0.9 and a pose rating of 1
			// counts 4.
			return Math.Clamp(result, 0, 3);
		}

		private int StarAlgorithm2(bool shouldLogDetails)
		{
			// Size is clamped to 0..1 but center is not, so c may reach 1.2 and boost the score. A
			// negative c makes Pow return NaN, every threshold comparison below then fails, and
			// the result is 0.
			var s = Math.Clamp(CalculateSizeRating(), 0, 1);
			var c = CalculateCenterRating();
			var sizeStrictness = 1.65f;
			var centerStrictness = 1.25f;
			// Each rating is raised to its strictness: exponents above 1 punish low values harder,
			// while 0.07 keeps the pose factor near 1, e.g. a pose rating of 0.5 gives about
			// 0.953.
			var poseStrictness = .07f;
			var sw = MathF.Pow(s, sizeStrictness);
			var cw = MathF.Pow(c, centerStrictness);
			var pw = MathF.Pow(Pose.GetPoseRating(), poseStrictness);
			var score = sw * cw * pw;

			if (shouldLogDetails)
			{
				LocalClient.Print($"Raw: s{s} c{c} p{Pose.GetPoseRating()}");
				LocalClient.Print($"Weighted: s{sw} c{cw} p{pw}");
				LocalClient.Print($"{(int)(score * 100)}%");
			}

			// Worked case: s 0.667 gives sw about 0.51, a center distance of 0.05 gives c 1.1 and
			// cw about 1.13, and a pose rating of 1 gives pw 1; the score is about 0.58, which
			// rates 2.
			return score switch
			{
				_ when score >= .9f => 3,
				_ when score > .5f => 2,
				_ when score > .08 => 1,
				_ => 0
			};
		}

		private int StarAlgorithm1()
		{
			// Starts at one and moves with each threshold below. Sizes under 0.2 return 0
			// outright, and a size over 1 with a center over 1 returns 3 before any counting.
			var stars = 1;

			var size = CalculateSizeRating();
			if (size < .2f)
				return 0;

			var center = CalculateCenterRating();

			if (size > 1f && center > 1)
				return 3;

			if (size < .4f) stars--;
			if (size < .25f) stars--;
			if (center < .5f) stars--;

			if (center > 1f) stars++;
			if (size > .8f) stars++;
			if (size > 1f) stars++;
			if (Pose.GetPoseRating() >= 1) stars++;
			return stars;
		}

		public Vector2 CenterScreenPosition(Rect2 aspectRatioRect) => PercentToScreen(aspectRatioRect, CenterScreenPercent);
		public Vector2 FeetScreenPosition(Rect2 aspectRatioRect) => PercentToScreen(aspectRatioRect, FeetPositionPercent);
		public Vector2 HeadScreenPosition(Rect2 aspectRatioRect) => PercentToScreen(aspectRatioRect, HeadPositionPercent);

		private static Vector2 PercentToScreen(Rect2 aspectRatioRect, Vector2 percent)
		{
			// Both axes are scaled by the rect's height, then offset by its position; for a rect
			// at (100, 0) sized (1600, 900), percent (0.5, 0.5) maps to (550, 450).
			return percent * aspectRatioRect.Size.Y + aspectRatioRect.Position;
		}

		public float TotalSizeAndCenterRating()
		{
			// Both calls fill the rating caches if they are empty.
			var centerRating = CalculateCenterRating();
			var s = CalculateSizeRating();
			return centerRating + s;
		}

		/// <summary>
		/// Covers every constructor parameter except HasAtLeastOneEntryInGuidebook, so positional
		/// deconstruction yields fourteen values.
		/// </summary>
		public readonly void Deconstruct(out FormatVersion Version, out BirdSpeciesEnum Species,
			out BirdAnimation Animation, out bool IsFlying, out Vector3 BirdGlobalPosition, out bool IsLifer,
			out BirdPose Pose, out bool IsShiny, out bool IsFirstShiny, out Vector2 CenterScreenPercent,
			out Vector2 FeetPositionPercent, out Vector2 HeadPositionPercent, out BirdInstanceId BirdInstanceId,
			out int RepeatCount)
		{
			Version = this.Version;
			Species = this.Species;
			Animation = this.Animation;
			IsFlying = this.IsFlying;
			BirdGlobalPosition = this.BirdGlobalPosition;
			IsLifer = this.IsLifer;
			Pose = this.Pose;
			IsShiny = this.IsShiny;
			IsFirstShiny = this.IsFirstShiny;
			CenterScreenPercent = this.CenterScreenPercent;
			FeetPositionPercent = this.FeetPositionPercent;
			HeadPositionPercent = this.HeadPositionPercent;
			BirdInstanceId = this.BirdInstanceId;
			RepeatCount = this.RepeatCount;
		}
	}
}
