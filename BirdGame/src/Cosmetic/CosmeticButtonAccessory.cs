/*
 * Button for one accessory item: SetConfig shows its texture and remembers its id, which
 * IsCurrentlyEquipped and GetCosmeticConfig read.
 */
namespace BirdGame.Cosmetic;

using BirdGameData.Core;
using BirdGameData.Serialization;
using BirdGame.UI;
using Godot;
using WelteVik.Generated;
using WelteVikGodot.Core;

public partial class CosmeticButtonAccessory : CosmeticButtonBase, ICosmeticButton<CosmeticApparel>
{
    private readonly CachedNode<TextureRect> _textureRect = new("ImageHolder/Container/Sprite");
    private CosmeticApparelEnum _uid;

    public void SetConfig(CosmeticApparel resource)
    {
        // A null resource leaves the previous texture and id unchanged.
        if (resource == null)
        {
            return;
        }

        _textureRect.Get(this).Texture = resource.Texture;
        _uid = resource.UidAsEnum();
    }

    protected override void AfterUpdateDisplay()
    {
    }

    /// <summary>
    /// Equipped means the save file's accessory slot holds this button's id.
    /// </summary>
    public override bool IsCurrentlyEquipped() => CoreState.SerializedState.SaveFile.Cosmetics.ApparelIndex(ApparelSlot.Accessory) == _uid;
    public override ICosmeticConfig GetCosmeticConfig() => _uid.ReadOrDefault()!;
}
