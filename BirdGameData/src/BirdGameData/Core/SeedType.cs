/*
 * Config for a seed type: its textures, localized name, and the identifiers used by perch points
 * and items. The two material properties build a Godot material on first access from the loaded
 * texture, or a missing-texture placeholder, and cache it on the instance. Because of that cache,
 * the Apply methods hand every mesh or emitter the same material object.
 */
using System.Diagnostics.CodeAnalysis;
using Godot;
using Newtonsoft.Json;
using WelteVik.Generated;
using WelteVikCore.Configuration;
using WelteVikGodot.Configuration;
using BirdGameData.Serialization;

namespace BirdGameData.Core;

[SerializedTypeId("SeedType")]
public class SeedType : Config
{
    /// <summary>
    /// A seed type without a name yet; loading from JSON fills the name in.
    /// </summary>
    [SetsRequiredMembers]
    public SeedType()
    {
        SeedNameLocalized = new LocalizedStringReference(0);
    }

    /// <summary>
    /// Built lazily by the material getters; null means not built yet.
    /// </summary>
    private Godot.Material? _cachedBagMaterial;
    private StandardMaterial3D? _cachedParticleMaterial;

    [JsonProperty("bag_texture")] public ResourceReference<Texture2D> BagTexture { get; init; } = new();
    [JsonProperty("decal_texture")] public ResourceReference<Texture2D> DecalTexture { get; init; } = new();
    [JsonProperty("icon_texture")] public ResourceReference<Texture2D> IconTexture { get; init; } = new();
    [JsonProperty("particle_texture")] public ResourceReference<Texture2D> ParticleTexture { get; init; } = new();

    [JsonProperty("name")]
    public required LocalizedStringReference SeedNameLocalized { get; set; }

    /// <summary>
    /// The material that should be applied to the seed bag.
    /// </summary>
    [JsonIgnore]
    public Godot.Material BagMaterial
    {
        get
        {
            if (_cachedBagMaterial is null)
            {
                var material = new StandardMaterial3D();
                // If no texture comes back, the shared missing texture is used, and that material
                // is cached as well, so a texture that loads later is not picked up.
                var texture = BagTexture.CachedResource.GetOrLoadOrNull() ?? SerializationConstants.MissingTexture;
                material.AlbedoTexture = texture;
                _cachedBagMaterial = material;
            }

            return _cachedBagMaterial;
        }
    }

    /// <summary>
    /// The material that should be applied to the particle system emitters.
    /// </summary>
    [JsonIgnore]
    public Godot.Material ParticleMaterial
    {
        get
        {
            if (_cachedParticleMaterial is null)
            {
                var material = new StandardMaterial3D();
                // Alpha scissor hides pixels below half alpha instead of blending them, and
                // particle billboarding turns each quad to face the camera.
                material.AlphaScissorThreshold = 0.5f;
                material.Transparency = BaseMaterial3D.TransparencyEnum.AlphaScissor;
                material.AlbedoTexture = ParticleTexture.CachedResource.GetOrLoadOrNull() ?? SerializationConstants.MissingTexture;
                material.BillboardMode = BaseMaterial3D.BillboardModeEnum.Particles;
                _cachedParticleMaterial = material;
            }

            return _cachedParticleMaterial;
        }
    }

    public void ApplyParticleTextureToEmitter(GpuParticles3D particles)
    {
        if (particles is not null)
        {
            // The material is set on surface 0 of the draw-pass mesh resource itself rather than
            // on the node; a null emitter is skipped.
            particles.DrawPass1.SurfaceSetMaterial(0, ParticleMaterial);
        }
    }

    public void ApplyBagTextureToMesh(MeshInstance3D mesh)
    {
        if (mesh is not null)
        {
            // This is a per-node override of surface 0, which leaves the mesh resource untouched;
            // a null mesh is skipped.
            mesh.SetSurfaceOverrideMaterial(0, BagMaterial);
        }
    }

    public PerchPointDescriptor PerchDescriptor()
    {
        // The uid becomes the descriptor's id, so GetSeedTypeIfApplicable can cast it back to
        // SeedTypeEnum.
        return new PerchPointDescriptor(PerchPointDescriptorType.SeedTypeResource, Uid());
    }

    public ItemId GetItemId()
    {
        // The uid is cast to AnyConfigEnum to key this seed under the seeds item type.
        return new ItemId(ItemTypeEnum.Seeds, (AnyConfigEnum)Uid());
    }
}
