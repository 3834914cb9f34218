/*
 * Fills a grid of status cells with one bird's guidebook star counts from the save file, one cell
 * per pose in the order GuidebookPoses returns. Cells are matched to poses by their child order in
 * the grid.
 */
using System.Linq;
using BirdGame.Core;
using BirdGameData.Serialization;
using WelteVik.Generated;

namespace BirdGame.UI;

using Godot;
using WelteVikCore.Core;
using WelteVikGodot.Core;

public partial class CameraGuidebookStatusPreview : Control
{
    private readonly CachedNode<Control> _content = new(
        //Path
        "GridContainer"
        );

    private readonly ParentCore _parentCore = new();
    private GameCoreState CoreState => _parentCore.State(this);

    public void ShowForBird(BirdSpeciesEnum bird)
    {
        int[] starCounts = SerializationConstants.GuidebookPoses().Select(pose =>
        {
            GuidebookEntry? entry = CoreState.SerializedState.SaveFile.Guidebook.GetValueOrDefault(new GuidebookKey(bird, pose));
            // Poses without a guidebook entry count as zero stars.
            return entry?.StarCount ?? 0;
        }).ToArray();

        CameraGuidebookStatusCell[] cells =
            _content.Get(this).GetChildren().Where(a => a is CameraGuidebookStatusCell).Cast<CameraGuidebookStatusCell>()
                .ToArray();

        int index = 0;
        foreach (GuidebookPose pose in SerializationConstants.GuidebookPoses())
        {
            // Stops early when the grid has fewer cells than poses. Cells beyond the pose count
            // are left unchanged.
            if (!cells.IsValidIndex(index))
            {
                return;
            }

            CameraGuidebookStatusCell cell = cells[index];
            int starCount = starCounts.IsValidIndex(index) ? starCounts[index] : 0;
            cell.Display(pose, starCount, CoreState.SerializedState.Settings.Locale);
            // A fully completed pose (3 stars) is tinted gold. Any other pose is set back to
            // white, so a gold tint from an earlier bird does not remain.
            if (starCount == 3)
            {
                cell.SelfModulate = Colors.Gold;
            }
            else
            {
                cell.SelfModulate = Colors.White;
            }

            index++;
        }
    }
}
