/*
 * Displays a mouth cosmetic as a button with closed and open images, matches it against the saved
 * mouth choice, and flaps the mouth while hovered or focused.
 */
using BirdGameData.Core;
using Godot;
using WelteVik.Generated;
using WelteVikGodot.Core;

namespace BirdGame.Cosmetic;

public partial class CosmeticButtonMouth : CosmeticButtonBase, ICosmeticButton<CosmeticMouth>
{
    private readonly CachedNode<TextureRect> _closed = new("ImageHolder/Closed");

    private readonly CachedNode<TextureRect> _open = new("ImageHolder/Open");

    private float _hoverTime;

    private CosmeticMouthEnum _mouthUid;

    #region Interface ICosmeticButton<out CosmeticMouth>

    public void SetConfig(CosmeticMouth resource)
    {
        // A null resource leaves the textures and uid unchanged.
        if (resource == null) { return; }
        _closed.Get(this).Texture = resource.Closed;
        _open.Get(this).Texture = resource.Open;
        _closed.Get(this).FlipH = true;
        _open.Get(this).FlipH = true;
        _mouthUid = resource.UidAsEnum();
        ShowAsOpen(false);
    }

    #endregion

    protected override void AfterUpdateDisplay()
    {
    }

    public override bool IsCurrentlyEquipped()
    {
        return _mouthUid == CoreState.SerializedState.SaveFile.Cosmetics.Mouth;
    }

    public override ICosmeticConfig GetCosmeticConfig()
    {
        return _mouthUid.ReadOrDefault();
    }

    public override void _Process2(double delta)
    {
        if (IsFocusedOrHovered())
        {
            _hoverTime += (float)delta;
            // The sine has a period of 2π/25 ≈ 0.25 s, so the mouth opens for about 0.126 s and
            // then closes for the same time, roughly four flaps a second.
            ShowAsOpen(MathF.Sin(_hoverTime * 25) > 0);
        }
        else
        {
            // Resetting restarts the phase, so the next hover opens the mouth on its first frame.
            _hoverTime = 0;
            ShowAsOpen(false);
        }
    }

    private void ShowAsOpen(bool isOpen)
    {
        _open.Get(this).Visible = isOpen;
        _closed.Get(this).Visible = !isOpen;
    }
}
