/*
 * At startup, sets skip_foam on the surface-0 shader material when rendering through the opengl3
 * driver.
 */
using Godot;

namespace BirdGame.Core;
public partial class WaterShaderSwitcher : MeshInstance3D
{
	public override void _Ready()
	{
		// skip foam when using OpenGL
		if (RenderingServer.GetCurrentRenderingDriverName() == "opengl3")
		{
			if (GetSurfaceOverrideMaterial(0) is ShaderMaterial material)
				material.SetShaderParameter("skip_foam", true);
		}
	}
}
