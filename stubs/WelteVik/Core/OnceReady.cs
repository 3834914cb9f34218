// Replaces the studio framework: a flag that becomes ready once (e.g. when a game has started) and stays so.
namespace WelteVikCore.Core;

public partial class OnceReady
{
    public bool IsReady { get; private set; }

    public void BecomeReady()
    {
        IsReady = true;
    }
}
