using WelteVikGodot.Core;

namespace BirdGameData.Serialization;

/// <summary>
/// The photos taken but not yet developed. Capacity comes from SaveFile.FilmCapacity.
/// </summary>
public class SerializedFilm : SerializedPhotoList
{
    /// <summary>
    /// Raised by SnapPhoto; the camera view listens and takes the picture.
    /// </summary>
    public event Action? RequestSnapPhoto;
    public event Action<Photograph>? PhotoTaken;
    public event Action? PhotoTakeFailed;
    public event Action? PhotosChanged;

    public int PhotoCount() => Content.Count;

    public bool CanTakePhoto(int capacity) => PhotoCount() < capacity;

    public void SnapPhoto()
    {
        RequestSnapPhoto?.Invoke();
    }

    public void InvokeFailed()
    {
        PhotoTakeFailed?.Invoke();
    }

    /// <summary>
    /// Adds the photo when there is room, else reports a failed photo.
    /// </summary>
    public void TakePhoto(Photograph photograph, int capacity)
    {
        if (!CanTakePhoto(capacity))
        {
            InvokeFailed();
            return;
        }

        Content.Add(photograph.DesiredFileName);
        PhotoTaken?.Invoke(photograph);
        PhotosChanged?.Invoke();
    }

    /// <summary>
    /// Adds the photo whatever the capacity.
    /// </summary>
    public void ForceAddPhoto(Photograph photograph)
    {
        Content.Add(photograph.DesiredFileName);
        PhotosChanged?.Invoke();
    }

    public IEnumerable<Photograph> AllPhotos()
    {
        return Content.ToList().Select(PhotographDb.GetPhotograph);
    }

    public void ClearAllPhotos()
    {
        Content.Clear();
        PhotosChanged?.Invoke();
    }

    public void DebugClearEverything()
    {
        ClearAllPhotos();
        LocalClient.Print("Cleared film");
    }
}
