namespace BirdGame.Core;

public partial class DummyWorldStateOwner : WorldStateOwner
{
}
