/*
 * Keeps a process-wide cache of photographs and saves them as JSON files. The cache key is the
 * file name without ".json". GetPhotograph fills the cache from disk on first use, and AddPhoto
 * fills it at once and starts a save in the background. _savesInProgress counts running saves, and
 * Shutdown waits on it before clearing the cache. The remaining methods list photo files, remove
 * the ones the save file no longer uses, and export them as PNGs.
 */
using System.Collections.Concurrent;
using Newtonsoft.Json;
using WelteVik.Generated;
using WelteVikCore.Core;
using WelteVikGodot.Core;

namespace BirdGameData.Serialization;

public static class PhotographDb
{
	private static int _savesInProgress;

	private static readonly ConcurrentDictionary<string, Photograph?> _photographCache = new();

	public static Photograph GetPhotograph(string fileName)
	{
		if (_photographCache.TryGetValue(fileName, out var photo))
		{
			{
				// A null entry is treated as a cache miss and loaded again.
				if (photo != null)
				{
					return photo;
				}
			}
		}

		var path = SerializationConstants.PhotoPath(fileName);

		Photograph loadedPhotograph;
		var fileInfo = new FileInfo(path);
		if (fileInfo.Exists)
		{
			var json = File.ReadAllText(path);
			var serialized = JsonHelpers.DeserializeSafe<SerializedPhotograph>(json);
			// The photograph is named after the file without its extension, which matches the
			// cache key.
			loadedPhotograph = serialized.CreatePhotograph(fileInfo.Name.RemoveFileExtension());
		}
		else
		{
			LocalClient.Error("Could not find file " + path);
			// A missing file still gives a placeholder photo, and caching it means later calls
			// return that placeholder without looking at the disk again.
			loadedPhotograph = Photograph.CreateEmpty(path);
		}

		_photographCache[fileName] = loadedPhotograph;
		return loadedPhotograph;
	}

	public static void AddPhoto(Photograph photograph)
	{
		_photographCache[photograph.DesiredFileName] = photograph;
		// The save is not awaited: AddPhoto returns once the save reaches its first await, and the
		// write finishes later.
		SavePhotoToDisk(photograph);
	}

	private static async Task SavePhotoToDisk(Photograph photograph)
	{
		_savesInProgress++;

		var fileName = photograph.DesiredFileName;
		LocalClient.Print("Writing image " + fileName);

		// WebP encoding and JSON serialization run on a thread-pool thread, off the caller's
		// thread.
		var json = await Task.Run(() =>
		{
			LocalClient.Print("Serializing image " + fileName);
			var serialized = photograph.ToSerialized();
			return JsonConvert.SerializeObject(serialized, Formatting.Indented);
		});

		try
		{
			await File.WriteAllTextAsync(SerializationConstants.PhotoPath(fileName), json);
		}
		catch (Exception e)
		{
			LocalClient.Error($"Photo write failed due to {e}");
		}

		// Raised whether or not the write succeeded.
		SavePhotoFinished?.Invoke();

		LocalClient.Print("Done writing image " + fileName);
		_savesInProgress--;
	}

	public static event Action? SavePhotoFinished;

	// Called during quit to ensure we finish saving before exiting
	public static async Task Shutdown()
	{
		LocalClient.Print("Shutting down PhotoDB");
		if (_savesInProgress > 0)
		{
			LocalClient.Print("Saving still in progress! Stalling shutdown");
			await Task.Run(() =>
			{
				var gaveUp = 0;
				// Polls once a second and gives up once gaveUp goes above 5, which is after about
				// six seconds of waiting.
				while (_savesInProgress > 0)
				{
					Thread.Sleep(1000);
					LocalClient.Print("Waiting for photos to save...");
					gaveUp++;
					if (gaveUp > 5)
					{
						LocalClient.Error("Waited too long, giving up!");
						return;
					}
				}
			});
		}

		LocalClient.Print("PhotoDB shutdown complete");
		// The cache is cleared even when the wait gave up with saves still running.
		_photographCache.Clear();
	}

	public static void DebugClearEverything()
	{
		_photographCache.Clear();
	}

	/// <summary>
	/// The names of every photo file on disk, with their ".json" extension, e.g. "133…-0.json".
	/// </summary>
	public static List<string> GetAllPhotoFiles()
	{
		return Directory.GetFiles(SerializationConstants.PhotoPathRoot, "*.json")
			.Select(Path.GetFileName)
			.OfType<string>()
			.ToList();
	}

	/// <summary>
	/// Photo files that the save file no longer uses anywhere. With shouldDelete false they are only
	/// listed in the log. Returns how many there are.
	/// </summary>
	public static int DeleteExcessPhotos(bool shouldDelete, SaveFile saveFile)
	{
		var used = saveFile.GetAllUsedPhotoFileNames().ToHashSet();
		// Both sides are file names that include ".json", so they can be compared directly.
		var excess = GetAllPhotoFiles().Where(a => !used.Contains(a)).ToList();
		foreach (var fileName in excess)
		{
			if (shouldDelete)
			{
				File.Delete(Path.Combine(SerializationConstants.PhotoPathRoot, fileName));
				// The cache key has no extension, so the extension is removed before the lookup.
				_photographCache.TryRemove(fileName.RemoveFileExtension(), out _);
			}

			LocalClient.Print((shouldDelete ? "Deleted unused photo " : "Unused photo ") + fileName);
		}

		return excess.Count;
	}

	/// <summary>
	/// Writes every photo on disk as a PNG image into user://Exports, named after the photo.
	/// </summary>
	public static void ExportAllPhotos()
	{
		var exportFolder = SerializationConstants.UserPath("Exports");
		Directory.CreateDirectory(exportFolder);
		foreach (var fileName in GetAllPhotoFiles())
		{
			var photoName = fileName.RemoveFileExtension();
			// GetPhotograph loads each photo not yet cached and adds it to the cache while
			// exporting.
			var error = GetPhotograph(photoName).Image.SavePng(Path.Combine(exportFolder, photoName + ".png"));
			if (error != Godot.Error.Ok)
			{
				LocalClient.Error($"Failed to export {photoName}: {error}");
			}
		}

		LocalClient.Print("Exported photos to " + exportFolder);
	}
}
