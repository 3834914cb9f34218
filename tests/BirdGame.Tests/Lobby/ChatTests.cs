/*
 * Runs a host and a joiner in one process, sends one chat line from the host, and checks that both
 * chat logs show the join announcement first and then the line with its profane word replaced by a
 * bird.
 */
using BirdGame.UI;
using GodotSteam;
using Xunit;

namespace BirdGame.Tests.Lobby;

public class ChatTests
{
    [Fact]
    public void ChatReachesEveryPlayerWithProfanityFilteredAndJoinsAnnounced()
    {
        using var host = new GameRun();
        host.HostGame();
        var hostLog = AddChatLog(host);
        using var joiner = new GameRun();
        // Creating the joiner pointed BIRDGAME_USER_DIR at the joiner's folder, so this points the
        // host's files back at its own.
        host.UseMyUserDirectory();
        joiner.JoinedLobby(host.State.CurrentSteamLobbyId!.Value);
        var joinerLog = AddChatLog(joiner);
        // Pumps host and joiner a frame each in turn, up to 600 times, until the host counts two
        // players.
        Assert.True(host.StepUntil(joiner, () => host.State.WorldState.PlayerList.AllPlayers().Count() == 2));

        host.Press("text_chat");
        host.Type("well DAMN it, nice bird");
        // One joiner frame lets the joiner's log get the line the host sent.
        joiner.Step();

        foreach (var log in new[] { hostLog, joinerLog })
        {
            var lines = log.GetParsedText().Split('\n');
            // Both runs share the one signed-in Steam user, so the announced name is the same
            // persona name in either log.
            Assert.Equal($"CHAT_ANNOUNCE_1 ({Steam.GetPersonaName()})", lines[0]);
            Assert.EndsWith("]: well 🐦 it, nice bird", lines[1]);
        }
    }

    /// <summary>The chat log, as the player UI's scene holds it.</summary>
    private static ChatLog AddChatLog(GameRun run)
    {
        var log = new ChatLog { Name = "ChatLog" };
        run.State.GameScreenProvider.Value.GetNode<PlayerUi>("UI").AddChild(log);
        return log;
    }
}
