/*
 * Holds one photo: its image, camera metadata, the birds and points of interest in frame, and
 * player names. AddBird keeps the bird list sorted by TotalSizeAndCenterRating, highest first, and
 * GuidebookStarBird picks the top-rated bird that passes QualifiesForPhoto. ToSerialized packs
 * everything into a SerializedPhotograph, with the image encoded as WebP.
 */
using Godot;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WelteVik.Generated;
using WelteVikCore.Core;
using WelteVikCore.MacOS;
using WelteVikCore.Windows;
using WelteVikGodot.Core;

namespace BirdGameData.Serialization;

public readonly record struct PhotoData(
	[property: JsonProperty("date_taken")] DateTime DateTaken,
	[property: JsonProperty("camera_position")] Vector3 CameraPosition,
	[property: JsonProperty("camera_rotation")] Vector3 CameraRotation,
	[property: JsonProperty("camera_fov")] float CameraFov
	);

public class Photograph
{
	private List<BirdDescriptionWrapper> _allBirds { get; } = new List<BirdDescriptionWrapper>();
	public List<PointOfInterestDescription> PointsOfInterest { get; } = new List<PointOfInterestDescription>();
	public List<string> Players { get; } = new List<string>();

	private static Image? _missingImage;
	/// <summary>
	/// Shared counter appended to generated names, so two photos made in the same clock tick still
	/// get different names, such as "…-0" and "…-1".
	/// </summary>
	private static int _photographId;

	public Photograph(Image image, PhotoData metadata, string? fileName = null)
	{
		Image = image;
		Metadata = metadata;
		// ToFileTimeUtc gives the current time as a count of 100-nanosecond ticks, which forms the
		// first part of the default name.
		DesiredFileName = fileName ?? $"{DateTime.Now.ToFileTimeUtc()}-{_photographId++}";
	}

	public string DesiredFileName { get; }
	public Image Image { get; }
	public PhotoData Metadata { get; }

	public bool CanAddToGuidebook => GuidebookStarBird() != null;

	/// <summary>
	/// Returns null when no bird qualifies, which makes CanAddToGuidebook false; with several
	/// candidates, the highest rating wins.
	/// </summary>
	public BirdDescription? GuidebookStarBird()
	{
		var candidates = AllQualifyingBirds().ToList();
		if (candidates.Count == 0)
		{
			return null;
		}
		else if (candidates.Count == 1)
		{
			return candidates.First().Description;
		}
		else
		{
			var bird = candidates.MaxBy(a => a.Description.TotalSizeAndCenterRating());
			return bird.Description;
		}
	}

	public IEnumerable<BirdDescriptionWrapper> AllQualifyingBirds()
	{
		return _allBirds.Where(a => a.Description.QualifiesForPhoto());
	}

	public SerializedPhotograph ToSerialized()
	{
		return new SerializedPhotograph(
			SerializedImage.SerializeWebP(Image),
			Metadata,
			_allBirds.ToArray(),
			PointsOfInterest.ToArray(),
			Players.ToArray());
	}

	public static Photograph CreateEmpty(string filename)
	{
		// The placeholder image is loaded once and then shared by every empty photo.
		_missingImage ??= SecretResourceLoader.LoadTyped<Texture2D>("res://Art/UI/EmptyPhoto.png").GetImage();
		// default leaves every metadata field zero, including DateTaken.
		return new Photograph(_missingImage, default, filename);
	}

	public void CopyToClipboard()
	{
		if (OS.GetName() == "macOS")
		{
			// Script to paste the image
			var fileSystem = new RealFileSystem(ProjectSettings.GlobalizePath("user://"));
			fileSystem.CreateDirectory("TempImages");
			string savePath = "user://TempImages/" + DesiredFileName + ".png";
			Error error = Image.SavePng(savePath);
			if (error != 0)
			{
				LocalClient.Error("Failed to save " + savePath + " ", error);
			}
			else
			{
				string fileName = ProjectSettings.GlobalizePath(savePath);
				var script =
					"set the clipboard to (read (POSIX file \"" + fileName + "\") as «class PNGf»)\n";
				LocalClient.Print("Running AppleScript: " + script);
				AppleScript.RunEscaped(script);
			}
		}
		else if (OS.GetName() == "Windows")
		{
			// Make a copy so we don't do weird things to the original
			var bgraImage = new Image();
			// Working on a copy leaves this photo's Image untouched while its bytes are being
			// converted.
			bgraImage.CopyFrom(this.Image);
			WindowsClipboard.SetBgraImage(bgraImage.GetBgraBytesOfFlippedImage(), bgraImage.GetWidth(), bgraImage.GetHeight());
		}
	}

	public void AddSeveralBirds(BirdDescriptionWrapper[] birds)
	{
		foreach (var bird in birds)
		{
			AddBird(bird);
		}
	}
	
	public void AddBird(BirdDescriptionWrapper bird)
	{
		_allBirds.Add(bird);

		// Comparing b to a sorts in descending order, so _allBirds[0] always has the highest
		// rating.
		_allBirds.Sort((a, b) =>
		{
			var bDescription = b.Description;
			var bRating = bDescription.TotalSizeAndCenterRating();
			var aDescription = a.Description;
			var aRating = aDescription.TotalSizeAndCenterRating();
			return bRating.CompareTo(aRating);
		});
	}
}
