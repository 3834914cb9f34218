/*
 * Root node of one apparel item's scene. CreateInstance builds it from the apparel's config. It
 * returns an empty controller for None or an invalid prefab. Otherwise it instantiates the prefab,
 * names it and applies the texture and tint. For hats it adds a default attach point if the prefab
 * lacks one. On entering the tree it finds an AttachPointOwner among its descendants and records
 * that node's position. The two Put methods then switch the point between that recorded spot and a
 * first-person offset.
 */
using Godot;
using System.Dynamic;
using System.Reflection.Metadata;
using BirdGame.Birds;
using BirdGameData.Core;
using BirdGameData.Serialization;
using WelteVik.Generated;
using WelteVikCore;
using WelteVikCore.Configuration;
using WelteVikGodot.Configuration;
using WelteVikGodot.Core;
using ObjectExtensions = WelteVikCore.ObjectExtensions;

namespace BirdGame.Cosmetic;

public partial class ApparelController : Node3D
{
	AttachPointOwner? _attachPointOwner;
	private Vector3 _savedAttachPointRelativePosition;
	
	public override void _EnterTree()
	{
		// This is not OnReady because the functional prefab
		// might have been swapped out for a new instance
		if (this.FindInDescendants<AttachPointOwner>() is { } attachPointOwner)
		{
			_attachPointOwner = attachPointOwner;
			// Recorded at tree entry, so it holds the prefab's own position or the fallback from
			// ValidateAndLogError.
			_savedAttachPointRelativePosition = attachPointOwner.Position;
		}
	}

	public AttachPointOwner? GetAttachPointOwnerIfApplicable()
	{
		return _attachPointOwner;
	}

	public void ApplyTexture(Texture2D texture2D, Color tint)
	{
		// A single material instance is shared by every mesh below, with alpha scissor cutout and
		// culling disabled.
		var material = new StandardMaterial3D
		{
			AlbedoTexture = texture2D,
			AlbedoColor = tint,
			Transparency = BaseMaterial3D.TransparencyEnum.AlphaScissor,
			CullMode = BaseMaterial3D.CullModeEnum.Disabled
		};

		foreach (var node in this.GetAllDescendants(false))
		{
			if (node is MeshInstance3D meshInstance3D)
				meshInstance3D.MaterialOverride = material;
		}
	}

	public static ApparelController CreateInstance(CosmeticApparelEnum apparel)
	{
		// An empty controller has no meshes and no attach point, so both Put methods return early
		// on it.
		if (apparel == CosmeticApparelEnum.None) return new ApparelController();
		
		var data = apparel.ReadOrDefault();
		// A missing prefab is logged and replaced by an empty controller, so callers still get a
		// node to add.
		if (!data.FunctionalPrefab.CachedResource.IsValid())
		{
			LocalClient.Error($"Could not instantiate apparel {apparel} (prefab path: {data.FunctionalPrefab.Path}), functional prefab is null");
			return new ApparelController();
		}
		
		var scene = data.FunctionalPrefab.CachedResource.GetOrLoad();
		var instance = scene.Instantiate<ApparelController>();
		instance.Name = data.InstanceInfo.Name;
		
		// The texture is optional; without one the prefab's own materials are left as they are.
		if (data.Texture.CachedResource.GetOrLoadOrNull() is { } texture)
			instance.ApplyTexture(texture, data.Tint.ToColor());

		instance.ValidateAndLogError(data);
		return instance;
	}

	private void ValidateAndLogError(CosmeticApparel config)
	{
		if (config.Slot == ApparelSlot.Hat && this.FindInDescendants<AttachPointOwner>() == null)
		{
			LocalClient.Error($"{config.FunctionalPrefab.Path} does not have a AttachPointOwner, birds cannot perch on your head if you're wearing it!");
			
			var attachPoint = new AttachPointOwner
			{
				Name = "AttachPoint",
				Position = new Vector3(0, 0.075f, 0)
			};
			// This is added before the instance enters the tree, so _EnterTree finds it and
			// records its 0.075 height.
			AddChild(attachPoint);
		}
	}

	public void PutAttachPointAtSavedPosition()
	{
		// Null when no AttachPointOwner was found at tree entry.
		if (_attachPointOwner == null) return;
		_attachPointOwner.Position = _savedAttachPointRelativePosition;
	}

	public void PutAttachPointAtFirstPersonSpot()
	{
		if (_attachPointOwner == null) return;
		_attachPointOwner.Position = new(0, 0, 0.6f); // This is enough to not look visibly eww
	}
}
