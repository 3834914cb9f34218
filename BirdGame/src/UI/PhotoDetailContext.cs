/*
 * Describes where a photo detail view was opened from and turns that into the list of photo names
 * to browse. A constructor or factory sets the Type, plus the one value that matters for it: a
 * guidebook key, a scrapbook index or a point of interest. GetFilteredPhotoNames gathers the
 * candidate photo names from the save file and keeps those that match the Type. Type None yields
 * nothing. The filter is an iterator, so the save file is read only when the result is enumerated.
 */
using System.Collections.Generic;
using System.Linq;
using BirdGameData.Serialization;
using WelteVik.Generated;

namespace BirdGame.UI;

public readonly struct PhotoDetailContext
{
    public enum ContextType
    {
        None,
        ShowAll,
        Guidebook,
        Scrapbook,
        PointOfInterest,
    }

    public ContextType Type { get; private init; }

    public GuidebookKey GuidebookKey { get; }

    /// <summary>
    /// Guidebook context; when ExistingPhotoName is non-null it is put at the front of the
    /// candidate list.
    /// </summary>
    public PhotoDetailContext(GuidebookKey guidebookKey, string existingPhotoName)
    {
        Type = ContextType.Guidebook;
        GuidebookKey = guidebookKey;

        ExistingPhotoName = existingPhotoName;
    }

    /// <summary>
    /// ExistingPhotoName is not set, so it stays null and nothing is put in front of the camera
    /// roll.
    /// </summary>
    public static PhotoDetailContext AnyPhoto => new()
    {
        Type = ContextType.ShowAll,
    };

    public int ScrapbookIndex { get; private init; } = 0;

    public static PhotoDetailContext Scrapbook(int scrapbookIndex, string existingPhotoName)
        => new()
        {
            Type = ContextType.Scrapbook,
            ScrapbookIndex = scrapbookIndex,
            ExistingPhotoName = existingPhotoName,
        };

    public PointOfInterestEnum PointOfInterestConfig { get; private init; } = PointOfInterestEnum.None;

    public string ExistingPhotoName { get; init; }

    public static PhotoDetailContext PointOfInterest(PointOfInterestEnum pointOfInterest, string existingPhotoName)
        => new()
        {
            Type = ContextType.PointOfInterest,
            PointOfInterestConfig = pointOfInterest,
            ExistingPhotoName = existingPhotoName,
        };

    /// <summary>
    /// Distinct drops repeats, so a photo that is both in the camera roll and in the scrapbook is
    /// listed once.
    /// </summary>
    public IEnumerable<string> GetFilteredPhotoNames(SaveFile saveFile) => FilterPhotosInternal(saveFile).Distinct();

    private IEnumerable<string> FilterPhotosInternal(SaveFile savefile)
    {
        // The camera roll is copied in reverse order. The existing photo goes in front and the
        // scrapbook photos go at the end.
        var uploadedList = ((IEnumerable<string>)savefile.CameraRoll.Content).Reverse().ToList();
        if (ExistingPhotoName is not null)
        {
            uploadedList.Insert(0, ExistingPhotoName);
        }
        uploadedList.AddRange(savefile.Scrapbook.AllPhotoNames());

        if (Type == ContextType.Guidebook)
        {
            // The photo already in this guidebook slot is yielded first, ahead of the matching
            // candidates.
            if (savefile.Guidebook.GetValueOrDefault(GuidebookKey) is { } guidebookEntry)
            {
                yield return guidebookEntry.Photograph.DesiredFileName;
            }

            // A lambda inside a struct cannot capture this, so the guidebook key is read through a
            // local copy.
            var context = this;
            foreach (var x in uploadedList.Select(PhotographDb.GetPhotograph).Where(photograph =>
                    {
                        var starBird = photograph.GuidebookStarBird();
                        // A candidate needs a star bird and CanAddToGuidebook, and must then match
                        // both the key's species and its calculated pose.
                        if (!photograph.CanAddToGuidebook || starBird is not { } starBirdValue)
                        {
                            return false;
                        }

                        var poseQualifies = starBirdValue.CalculateGuidebookPose() == context.GuidebookKey.Pose;
                        return starBirdValue.Species == context.GuidebookKey.Species && poseQualifies;
                    }))
            {
                yield return x.DesiredFileName;
            }
        }

        if (Type == ContextType.ShowAll)
        {
            foreach (var x in uploadedList)
            {
                yield return x;
            }
        }

        if (Type == ContextType.Scrapbook)
        {
            foreach (var x in uploadedList)
            {
                yield return x;
            }
        }

        if (Type == ContextType.PointOfInterest)
        {
            foreach (var x in uploadedList)
            {
                // The property pattern rejects null and empty lists before each point's Config is
                // checked against the wanted one.
                if (PhotographDb.GetPhotograph(x).PointsOfInterest is { Count: > 0 } points &&
                    points.Select(a => a.Config).Contains(PointOfInterestConfig))
                {
                    yield return x;
                }
            }
        }
    }
}
