using Godot;
using Newtonsoft.Json;
using WelteVik.Generated;

namespace BirdGameData.Serialization;

/// <summary>
/// The player's chosen look as saved. Colours are HTML hex strings without alpha, e.g. "f2d16b".
/// Change it through SetValue so listeners hear of it.
/// </summary>
public class Cosmetics
{
    [JsonProperty("body_color")] public string BodyColor { get; set; } = "f2d16b";
    [JsonProperty("hand_color")] public string HandColor { get; set; } = "f2d16b";
    [JsonProperty("mouth")] public CosmeticMouthEnum Mouth { get; set; }
    [JsonProperty("left_eye")] public CosmeticEyeEnum LeftEye { get; set; }
    [JsonProperty("right_eye")] public CosmeticEyeEnum RightEye { get; set; }
    [JsonProperty("shirt")] public CosmeticApparelEnum Shirt { get; set; }
    [JsonProperty("hat")] public CosmeticApparelEnum Hat { get; set; }
    [JsonProperty("camera")] public CosmeticApparelEnum Camera { get; set; }
    [JsonProperty("binoculars")] public CosmeticApparelEnum Binoculars { get; set; }
    [JsonProperty("accessory")] public CosmeticApparelEnum Accessory { get; set; }

    /// <summary>
    /// Raised after every SetValue with the look before and after.
    /// </summary>
    public event Action<CosmeticsStructure, CosmeticsStructure>? ValueChanged;

    public void SetValue(Action<Cosmetics> change)
    {
        var previous = GetStructure();
        change(this);
        ValueChanged?.Invoke(previous, GetStructure());
    }

    public CosmeticsStructure GetStructure()
    {
        return new CosmeticsStructure
        {
            BodyColor = ReadBodyColor(),
            HandColor = ReadHandColor(),
            Mouth = Mouth,
            LeftEye = LeftEye,
            RightEye = RightEye,
            Shirt = Shirt,
            Hat = Hat,
            Camera = Camera,
            Binoculars = Binoculars,
            Accessory = Accessory
        };
    }

    public CosmeticApparelEnum ApparelIndex(ApparelSlot slot) => GetStructure().GetUidAtApparelSlot(slot);

    public Color ReadBodyColor() => ReadColor(BodyColor);

    public Color ReadHandColor() => ReadColor(HandColor);

    /// <summary>
    /// A saved colour that is not valid hex reads as white.
    /// </summary>
    private static Color ReadColor(string html)
    {
        return Color.HtmlIsValid(html) ? Color.FromHtml(html) : Colors.White;
    }
}
