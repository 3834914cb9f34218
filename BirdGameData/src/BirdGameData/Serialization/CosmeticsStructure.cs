/*
 * Holds a player's whole look as plain value fields, with helpers that read the apparel in a slot
 * or return a changed copy. Each With method copies the struct by assignment, changes one field on
 * the copy and returns it, so the caller's value stays as it was. Because each returns a new
 * value, calls can be chained to build a look step by step.
 */
using BirdGameData.Core;
using Godot;
using WelteVik.Generated;

namespace BirdGameData.Serialization;

/// <summary>
/// A player's whole look as plain values, small enough to send to other players as bytes.
/// </summary>
public struct CosmeticsStructure
{
    /// <summary>
    /// Filled from the saved hex strings; a string that is not valid hex arrives here as white.
    /// </summary>
    public Color BodyColor;
    public Color HandColor;
    public CosmeticMouthEnum Mouth;
    public CosmeticEyeEnum LeftEye;
    public CosmeticEyeEnum RightEye;
    public CosmeticApparelEnum Shirt;
    public CosmeticApparelEnum Hat;
    public CosmeticApparelEnum Camera;
    public CosmeticApparelEnum Binoculars;
    public CosmeticApparelEnum Accessory;

    /// <summary>
    /// None for a slot that holds no apparel.
    /// </summary>
    public readonly CosmeticApparelEnum GetUidAtApparelSlot(ApparelSlot slot) => slot switch
    {
        ApparelSlot.Hat => Hat,
        ApparelSlot.Shirt => Shirt,
        ApparelSlot.Accessory => Accessory,
        ApparelSlot.Camera => Camera,
        ApparelSlot.Binoculars => Binoculars,
        _ => CosmeticApparelEnum.None
    };

    /// <summary>
    /// A copy wearing the apparel in its slot.
    /// </summary>
    public readonly CosmeticsStructure WithApparel(CosmeticApparel apparel)
    {
        // Assigning this copies the whole struct, which a readonly method needs before any field
        // can change.
        var result = this;
        var uid = apparel.UidAsEnum();
        // Any other slot value matches no case, and the copy comes back unchanged.
        switch (apparel.Slot)
        {
            case ApparelSlot.Hat:
                result.Hat = uid;
                break;
            case ApparelSlot.Shirt:
                result.Shirt = uid;
                break;
            case ApparelSlot.Accessory:
                result.Accessory = uid;
                break;
            case ApparelSlot.Camera:
                result.Camera = uid;
                break;
            case ApparelSlot.Binoculars:
                result.Binoculars = uid;
                break;
        }

        return result;
    }

    public readonly CosmeticsStructure WithMouth(CosmeticMouth mouth)
    {
        var result = this;
        result.Mouth = mouth.UidAsEnum();
        return result;
    }

    public readonly CosmeticsStructure WithEye(CosmeticEye eye, LeftOrRight side)
    {
        var result = this;
        // Any side other than Left sets the right eye.
        if (side == LeftOrRight.Left)
        {
            result.LeftEye = eye.UidAsEnum();
        }
        else
        {
            result.RightEye = eye.UidAsEnum();
        }

        return result;
    }
}
