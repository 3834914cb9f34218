/*
 * Marks a region of the world as one biome. On entering the scene tree it registers with the
 * world's bird AI client so hangouts can be matched to it, and it tells a player controller when
 * that player's body enters or leaves. Point tests check only its child sphere and box collision
 * shapes.
 */
using BirdGame.Player;
using Godot;
using WelteVik.Generated;

namespace BirdGame.Core;

public partial class BiomeZone : Area3D
{
	private WorldState State => _parentWorld.State(this);
	
	[Export]
	private BiomeEnum _biomeResource;
	public BirdGameData.Core.Biome Biome => _biomeResource.Read();

	private readonly ParentWorldOwner _parentWorld = new();
	
	public override void _EnterTree()
	{
		State.BirdAiClient.AddBiomeZone(this);
		BodyEntered += OnBodyEntered;
		BodyExited += OnBodyExited;
	}

	private void OnBodyEntered(Node3D body)
	{
		if (body is not PlayerController player)
		{
			return;
		}
		
		player.EnterBiome(_biomeResource);
	}

	private void OnBodyExited(Node3D body)
	{
		if (body is not PlayerController player)
		{
			return;
		}
		
		player.ExitBiome(_biomeResource);
	}

	public override void _ExitTree()
	{
		State.BirdAiClient.RemoveBiomeZone(this);
		BodyEntered -= OnBodyEntered;
		BodyExited -= OnBodyExited;
	}

	/// <summary>Returns true if the given global point is inside any of this zone's collision shapes.</summary>
	public bool ContainsPoint(Vector3 globalPoint)
	{
		foreach (var child in GetChildren())
		{
			if (child is not CollisionShape3D shape || shape.Shape == null)
			{
				continue;
			}

			// Converting into the shape's local space applies its position, rotation and scale, so
			// the tests below compare against the unscaled radius and half-extents.
			var localPoint = shape.ToLocal(globalPoint);

			// Shapes other than spheres and boxes fall through, so they never contain a point.
			switch (shape.Shape)
			{
				case SphereShape3D sphere:
					if (localPoint.Length() <= sphere.Radius)
					{
						return true;
					}
					break;

				case BoxShape3D box:
					// Size (4, 2, 4) gives half-size (2, 1, 2); local point (1.5, -0.5, 2) is
					// inside because every axis bound is inclusive.
					var halfSize = box.Size * 0.5f;
					if (System.Math.Abs(localPoint.X) <= halfSize.X
					    && System.Math.Abs(localPoint.Y) <= halfSize.Y
					    && System.Math.Abs(localPoint.Z) <= halfSize.Z)
					{
						return true;
					}
					break;
			}
		}

		return false;
	}
}
