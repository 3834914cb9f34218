// Stand-in for the controller-icons addon: the texture that shows the icon of an action or input path.
using Godot;

/// <summary>
/// A texture showing the icon named by <see cref="path"/>: an input action ("interact") or an icon path ("key/e").
/// Nothing renders here, so it draws as a blank texture.
/// </summary>
public partial class ControllerIconTexture : Texture2D
{
    public string path { get; set; } = "";
}
