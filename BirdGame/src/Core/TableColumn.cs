/*
 * Displays one column of a player table: a header label and a Content node that holds one
 * TableCell per row. One of the three Set content methods chooses how a cell renders a
 * SessionPlayerData, and calling another replaces the earlier choice; ShowData does nothing until
 * one has been called. ShowData then grows the cell list to the data length, applies the chosen
 * function to each row, and hides leftover cells instead of freeing them, so later calls reuse
 * them. Button and slider rows are rebuilt only when the cell shows a spacer or a different
 * player.
 */
using System;
using System.Collections.Generic;
using BirdGame.UI;
using BirdGameData.Serialization;
using Godot;
using WelteVikCore.Core;
using WelteVikGodot.Core;

namespace BirdGame.Core;

public partial class TableColumn : VBoxContainer
{
    private readonly CachedNode<Control> _content = new("Content");
    private readonly CachedNode<Label> _header = new("Header");
    /// <summary>
    /// Null until a Set content method runs; it holds the most recently set function.
    /// </summary>
    private Action<TableCell, SessionPlayerData>? _applyContent;
    private readonly CachedPackedScene<TableCell> _tableCellPrefab = new("res://Scenes/UI/TableCell.tscn");
    private readonly List<TableCell> _cells = new();
    private Control Content => _content.Get(this);

    /// <summary>
    /// Text cells have no skip check, so the label is rewritten on every ShowData call.
    /// </summary>
    public void SetStringContentFunction(Func<SessionPlayerData, Variant> getContent)
    {
        _applyContent = (tableCell, playerData) =>
        {
            var content = getContent(playerData);
            tableCell.DisplayText(content.AsString());
        };
    }

    public void SetButtonContentFunction(string buttonText, Action<SessionPlayerData> onPress, Func<SessionPlayerData, bool> shouldOmit)
    {
        _applyContent = (tableCell, playerData) =>
        {
            if (shouldOmit(playerData))
            {
                tableCell.DisplaySpacerInSubstituteForElement(TableCell.SpacerElement.Button);
                return;
            }

            // Skips rebuilding when this cell already holds this player's control rather than a
            // spacer, so a slider is not reset or a button rewired on every refresh.
            if (!tableCell.Spacer.Visible && playerData.SteamId != 0 && tableCell.AppliedSteamId == playerData.SteamId)
                return; 
            
            tableCell.DisplayButton(
                buttonText,
                () => onPress(playerData));
        };
    }

    public void SetSliderContentFunction(Func<SessionPlayerData, Variant> getContent, Action<SessionPlayerData, float> onSet, SliderValues initialSliderValues, Func<SessionPlayerData, bool> shouldOmit)
    {
        _applyContent = (tableCell, playerData) =>
        {
            if (shouldOmit(playerData))
            {
                tableCell.DisplaySpacerInSubstituteForElement(TableCell.SpacerElement.Slider);
                return;
            }
            
            if (!tableCell.Spacer.Visible && playerData.SteamId != 0 && tableCell.AppliedSteamId == playerData.SteamId)
                return; 
            
            // The value is read as a double and narrowed to float; the with expression makes a
            // copy carrying that starting value, so initialSliderValues stays the same for every
            // other row.
            var value = getContent(playerData);
            var floatValue = (float) value.AsDouble();
            var sliderValues = initialSliderValues with { StartingValue = floatValue };
            tableCell.DisplaySlider(
                sliderValues,
                newValue => onSet(playerData, newValue));
        };
    }

    public void SetTitle(string title)
    {
        _header.Get(this).Text = title;
    }

    /// <summary>
    /// Frees whatever children the scene placed under Content, so the only rows shown are cells
    /// created by AddCell.
    /// </summary>
    public override void _Ready()
    {
        var children = Content.GetChildren();
        foreach (var child in children)
        {
            child?.QueueFree();
        }
    }

    /// <summary>
    /// Example: with five cells and three players, cells 0 to 2 are filled and cells 3 and 4
    /// hidden; a later call with six players adds one cell and fills all six.
    /// </summary>
    public void ShowData(SessionPlayerData[] dataList)
    {
        if (_applyContent == null)
            return;

        // Counts _cells, not Content's children, so children freed in _Ready but not yet removed
        // do not count toward the total.
        var currentChildCount = _cells.Count;
        if (currentChildCount < dataList.Length)
        {
            for (var i = currentChildCount; i < dataList.Length; i++)
            {
                AddCell();
            }
        }

        for (var i = 0; i < _cells.Count; i++)
        {
            var cell = _cells[i];
            if (dataList.IsValidIndex(i))
            {
                var playerData = dataList[i];
                cell.Show();
                _applyContent?.Invoke(cell, playerData);

                // A zero id is never recorded, so such rows never pass the skip check and are
                // rebuilt on every call; the cell keeps any earlier nonzero id.
                if (playerData.SteamId != 0)
                {
                    cell.AppliedSteamId = playerData.SteamId;
                }
            }
            else
            {
                cell.Hide();
            }
        }
    }

    private void AddCell()
    {
        var newCell = _tableCellPrefab.LoadAndInstantiate();
        _cells.Add(newCell);
        // Each row gets a fixed 64 pixel minimum height.
        newCell.CustomMinimumSize = new Vector2(0, 64);
        Content.AddChild(newCell);
    }
}
