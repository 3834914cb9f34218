using System.Collections.Generic;
using System.Linq;
using BirdGame.Core;
using BirdGameData.Serialization;
using Godot;
using WelteVik.Generated;

namespace BirdGame.DesktopUI;

/// <summary>
/// Holds enough info to build a spread. Primarily used for a representation that has room for rich text,
/// images, and even tooltips.
/// </summary>
/// <param name="tabIcon"></param>
/// <param name="tabColorBackground"></param>
/// <param name="tabColorForeground"></param>
/// <param name="pages"></param>
public class GuidebookSection(Texture2D tabIcon, Color tabColorBackground, Color tabColorForeground, List<IGuidebookSpread> pages)
{
	/// <summary>
	/// This is null when the section has no pages, as with a biome section that has just been
	/// built.
	/// </summary>
	public IGuidebookSpread PrimaryPage => Pages.FirstOrDefault();
	public Texture2D TabIcon { get; } = tabIcon;
	public Color TabColorBackground { get; } = tabColorBackground;
	public Color TabColorForeground { get; set; } = tabColorForeground;
	public List<IGuidebookSpread> Pages { get; } = pages;

	public bool IsHidden { get; set; }
}

public class GuidebookSectionBiome : GuidebookSection
{
	/// <summary>
	/// A missing icon falls back to the shared missing texture, so TabIcon is never null here. The
	/// page list starts empty and is filled later.
	/// </summary>
	public GuidebookSectionBiome(BirdGameData.Core.Biome biome) : base(biome.Icon.CachedResource.GetOrLoadOrNull() ?? SerializationConstants.MissingTexture, biome.PrimaryColor.ToColor(), biome.SecondaryColor.ToColor(), new List<IGuidebookSpread>())
	{
		Biome = biome.UidAsEnum();
	}
	public BiomeEnum Biome { get; }
}
