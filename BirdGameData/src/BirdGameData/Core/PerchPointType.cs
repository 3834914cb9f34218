/*
 * Config for a kind of perch point: it names the animation a bird uses there and builds a
 * descriptor carrying its uid.
 */
using Newtonsoft.Json;
using WelteVikCore.Configuration;

namespace BirdGameData.Core;

[SerializedTypeId("PerchPointType")]
public class PerchPointType : Config
{
    [JsonProperty("animation_type")]
    public required BirdHangoutAnimation AnimationType { get; set; }

    public PerchPointDescriptor Descriptor()
    {
        return new PerchPointDescriptor(PerchPointDescriptorType.PerchPointTypeResource, Uid());
    }
}
