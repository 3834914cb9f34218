/*
 * Eye cosmetic button: it shows an eye config's pupil and white textures and reports whether that
 * eye is equipped, checking the left or right slot in the save file by its tab. Each frame it
 * eases the pupil toward the mouse while focused or hovered, and back to center otherwise.
 */
using BirdGame.Cosmetic;
using BirdGame.UI;
using BirdGameData.Core;
using Godot;
using WelteVik.Generated;
using WelteVikGodot.Core;
using System;

namespace BirdGame.Cosmetic;

public partial class CosmeticButtonEye : CosmeticButtonBase, ICosmeticButton<CosmeticEye>
{
    private readonly CachedNode<TextureRect> _pupil = new("ImageHolder/Container/Pupil");
    private readonly CachedNode<TextureRect> _white = new("ImageHolder/Container/White");

    /// <summary>
    /// Set only by SetConfig, so it keeps the enum's default value until a non-null config arrives.
    /// </summary>
    private CosmeticEyeEnum _eyeUid;

    public void SetConfig(CosmeticEye resource)
    {
        // A null config leaves the textures and the stored uid unchanged.
        if (resource == null)
        {
            return;
        }
        _pupil.Get(this).Texture = resource.Pupil;
        _white.Get(this).Texture = resource.White;
        _eyeUid = resource.UidAsEnum();
    }

    protected override void AfterUpdateDisplay()
    {
        // no behavior
    }

    public override bool IsCurrentlyEquipped()
    {
        if (Tab == CosmeticTab.LeftEye)
        {
            return CoreState.SerializedState.SaveFile.Cosmetics.LeftEye == _eyeUid;
        }
        if (Tab == CosmeticTab.RightEye)
        {
            return CoreState.SerializedState.SaveFile.Cosmetics.RightEye == _eyeUid;
        }
        // Tabs other than the two eye tabs never count as equipped.
        return false;
    }

    public override ICosmeticConfig GetCosmeticConfig()
    {
        return _eyeUid.ReadOrDefault();
    }

    public override void _Process2(double delta)
    {
        if (IsFocusedOrHovered())
        {
            var containerCenter = GetGlobalRect().GetCenter();
            var pupilPosition = GetGlobalMousePosition() - containerCenter;
            var whiteSize = _white.Get(this).Size;
            // Example: a white of 40x30 gives innerRadius 15, so a mouse 30 px right of center is
            // clamped to 15.
            var innerRadius = Math.Min(whiteSize.X, whiteSize.Y) / 2;
            if (pupilPosition.Length() > innerRadius)
            {
                pupilPosition = pupilPosition.Normalized() * innerRadius;
            }
            // The target is half the clamped offset (7.5 in the example above), approached by 15%
            // of the remaining distance per call.
            _pupil.Get(this).Position = _pupil.Get(this).Position.Lerp(pupilPosition / 2, 0.15f);
        }
        else
        {
            // Returns to center faster, at 25% per call.
            _pupil.Get(this).Position = _pupil.Get(this).Position.Lerp(Vector2.Zero, 0.25f);
        }
    }
}
