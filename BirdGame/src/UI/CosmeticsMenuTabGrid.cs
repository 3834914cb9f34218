/*
 * Creates headed grid sections for a cosmetics tab by cloning a template node, and picks which
 * cosmetic button gets focus when the tab opens.
 */
using System.Collections.Generic;
using System.Linq;
using BirdGame.Cosmetic;
using BirdGameData.Core;
using Godot;
using Godot.Collections;
using WelteVikCore.Core;
using WelteVikGodot.Core;

namespace BirdGame.UI;

[GlobalClass]
public partial class CosmeticsMenuTabGrid : CosmeticsMenuTab
{
    private readonly CachedNode<Control> _root = new("Scroll/Stack");
    private readonly CachedNode<GridAndHeader> _template = new("GridAndHeaderTemplate");

    private List<GridAndHeader> _allGridAndHeaders = [];
    
    public Control CreateGrid(TranslatedString header)
    {
        PerfClamps.Start("create_grid");
        // Each call clones the template and appends the copy under Scroll/Stack, so sections
        // appear in creation order.
        var grid = _template.Get(this).Duplicate() as GridAndHeader;
        grid.Visible = true;
        _root.Get(this).AddChild(grid);

        grid.Header.Text = header;
        PerfClamps.End("create_grid");
        _allGridAndHeaders.Add(grid);
        return grid.GetNode<Control>("Grid");
    }

    /// <summary>
    /// Searches sections in creation order. The first equipped button wins; otherwise it returns
    /// the first button seen, or null when no grid holds a button.
    /// </summary>
    public override Control GetDefaultFocusNode()
    {
        Control fallback = null;
        foreach (var gridAndHeader in _allGridAndHeaders)
        {
            foreach (var button in gridAndHeader.Grid.GetChildren().OfType<CosmeticButtonBase>() ?? [])
            {
                if (fallback == null)
                {
                    fallback = button;
                }
                if (button.IsCurrentlyEquipped())
                {
                    return button;
                }
            }
        }
        return fallback;
    }
}
