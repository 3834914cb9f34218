/*
 * Static body carrying an editor-assigned point-of-interest value.
 */
using Godot;
using WelteVik.Generated;

namespace BirdGame.Objects
{
	public partial class PointOfInterest : StaticBody3D
	{
		[Export]
		private PointOfInterestEnum _config;
		/// <summary>
		/// Getter only, so code elsewhere cannot replace it.
		/// </summary>
		public PointOfInterestEnum Config => _config;
	}
}
