/*
 * Acts as a solid forcefield around a biome until that biome is unlocked, then fades it out and
 * stops it from colliding. On entering the tree it builds one shader material, hands it to the
 * progression state for its biome, listens for unlocks, and draws each box or concave-polygon
 * collision child as a mesh. When the matching biome unlocks, Open clears its collision and queues
 * a tween. Each frame, _Process advances that tween and copies the scale, opacity and fade values
 * into the shader until the tween is done.
 */
using BirdGame.Core;
using ExTween;
using Godot;
using WelteVikGodot.Core;
using WelteVik.Generated;

namespace BirdGame.Objects;

public partial class BiomeBlocker : StaticBody3D
{
	[Export] private BiomeEnum _biome;
	public BiomeEnum Biome => _biome;
	/// <summary>
	/// The state is looked up through the parent-world helper on each access, so it is only usable
	/// once the node is in a tree.
	/// </summary>
	private WorldState State => _worldOwner.State(this);

	private MeshInstance3D _meshInstance3D = null!;
	private ShaderMaterial _shaderMaterial = null!;
	private readonly SequenceTween _tween = new();
	
	/// <summary>
	/// These starting values match the ones Open resets to before it animates.
	/// </summary>
	private readonly TweenableFloat _opacity = new(0.25f);
	private readonly TweenableFloat _scale = new(1);
	private readonly TweenableFloat _fadeStart = new(1);
	private readonly TweenableFloat _fadeEnd = new(2);

	private readonly CachedResource<Shader> _shader = new("res://Shaders/Forcefield.gdshader");
	private readonly CachedResource<Texture2D> _texture = new("res://Art/Skybox/sun.png");
	private readonly ParentWorldOwner _worldOwner = new();

	private void Open()
	{
		// A collision layer of zero takes the body off every layer, so nothing collides with it
		// any more.
		CollisionLayer = 0;

		_fadeStart.Value = 1;
		_fadeEnd.Value = 2;
		_opacity.Value = 0.25f;
		_scale.Value = 1;
		// Scale shrinks from 1 to 0.15 over 3 seconds. Alongside it, fade_end goes from 2 to 50
		// and opacity from 0.25 to 0.5 during the first second, then opacity drops to 0 over the
		// next second. The fade is therefore finished at 2 seconds and the shrink at 3.
		_tween.Add(new MultiplexTween()
			.Add(_scale.TweenTo(0.15f, 3, Ease.CubicFastSlow))
			.Add(new SequenceTween()
				.Add(new MultiplexTween()
					.Add(_fadeEnd.TweenTo(50, 1, Ease.Linear))
					.Add(_opacity.TweenTo(0.5f, 1, Ease.QuadFastSlow)))
				.Add(_opacity.TweenTo(0, 1, Ease.QuadSlowFast))));
	}

	private void OnBiomeUnlocked(BiomeEnum biome, bool isQuiet)
	{
		if (biome == _biome)
		{
			Open();
		}
	}

	public override void _Process(double delta)
	{
		// Shader parameters are only written while a tween is running, so an unopened blocker
		// keeps its material's own values.
		if (_shaderMaterial == null || _tween.IsDone())
		{
			return;
		}

		// The tween advances before the values are read, so the shader gets this frame's values.
		_tween.UpdateAndClearIfDone((float)delta);
		_shaderMaterial.SetShaderParameter("scale", _scale.Value);
		_shaderMaterial.SetShaderParameter("opacity", _opacity.Value);
		_shaderMaterial.SetShaderParameter("fade_start", _fadeStart.Value);
		_shaderMaterial.SetShaderParameter("fade_end", _fadeEnd.Value);
	}

	public override void _EnterTree()
	{
		_shaderMaterial = new ShaderMaterial();
		_shaderMaterial.SetShaderParameter("tex1", _texture.GetOrLoad());
		_shaderMaterial.SetShaderParameter("tex2", _texture.GetOrLoad());
		_shaderMaterial.Shader = _shader.GetOrLoad();
		_shaderMaterial.RenderPriority = 5;

		// The progression state receives the same material instance that this node draws with.
		State.Progression.SetForceFieldMaterial(_biome, _shaderMaterial);

		State.Progression.BiomeUnlocked += OnBiomeUnlocked;

		foreach (var child in GetChildren(false))
		{
			void BuildShape(CollisionShape3D collisionShape3D, ConcavePolygonShape3D concavePolygonShape3D)
			{
				// The faces come back as a flat vertex list, three per triangle, which matches the
				// Triangles primitive used below.
				var faces = concavePolygonShape3D.GetFaces();

				var surfaceTool = new SurfaceTool();
				surfaceTool.Begin(Mesh.PrimitiveType.Triangles);

				foreach (var face in faces)
				{
					surfaceTool.AddVertex(face);
				}

				// The faces carry positions only, so the normals are computed here from the
				// triangles.
				surfaceTool.GenerateNormals();
				var arrayMesh = surfaceTool.Commit();

				// When there are several shapes, this field keeps only the last mesh built.
				_meshInstance3D = CreateMeshInstance(collisionShape3D);
				_meshInstance3D.Mesh = arrayMesh;
			}

			void BuildBox(CollisionShape3D collisionShape3D, BoxShape3D boxShape3D)
			{
				_meshInstance3D = CreateMeshInstance(collisionShape3D);

				var boxMesh = new BoxMesh();
				boxMesh.Size = boxShape3D.Size;

				_meshInstance3D.Mesh = boxMesh;
			}

			// Collision shapes of any other kind get no mesh.
			if (child is CollisionShape3D collisionShape3D)
			{
				if (collisionShape3D.Shape is ConcavePolygonShape3D concavePolygonShape3D)
				{
					BuildShape(collisionShape3D, concavePolygonShape3D);
				}

				if (collisionShape3D.Shape is BoxShape3D boxShape3D)
				{
					BuildBox(collisionShape3D, boxShape3D);
				}
			}
		}
	}

	private MeshInstance3D CreateMeshInstance(CollisionShape3D shape)
	{
		var meshInstance3D = new MeshInstance3D();
		meshInstance3D.MaterialOverride = _shaderMaterial;
		AddChild(meshInstance3D);
		// Only position and rotation are copied from the shape, not its scale.
		meshInstance3D.Position = shape.Position;
		meshInstance3D.Rotation = shape.Rotation;
		return meshInstance3D;
	}

	public override void _ExitTree()
	{
		// Removing the handler stops unlocks from reaching this node after it leaves the tree.
		State.Progression.BiomeUnlocked -= OnBiomeUnlocked;
	}
}
