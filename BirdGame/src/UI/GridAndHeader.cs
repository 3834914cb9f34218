/*
 * Gives access to the child Control "Grid" and the child Label "Header" through cached node
 * lookups.
 */
using Godot;
using Godot.Collections;
using WelteVikGodot.Core;

namespace BirdGame.UI;

public partial class GridAndHeader : Control
{
    
    readonly CachedNode<Control> _grid = new("Grid");
    public Control Grid => _grid.Get(this);
    readonly CachedNode<Label> _header = new("Header");
    public Label Header => _header.Get(this);
}
