/*
 * A contravariant contract for buttons that take a config derived from Config.
 */
using Godot;
using WelteVikCore.Configuration;

namespace BirdGame.Cosmetic;

public interface ICosmeticButton<in TConfig> where TConfig : Config
{
  void SetConfig(TConfig config);
}
