/*
 * A contract for types set up from a Config, whose Initialize returns a bool.
 */
using WelteVikCore.Configuration;

namespace BirdGame.ConfigEditor
{
	public interface ICanInitializeFromConfig
	{
		bool Initialize(Config config);
	}
}
