/*
 * Tests the data layer without playing a game. Each test class fills the config server in its
 * constructor. The analytics test builds one player's telemetry rows over two sessions and passes
 * them through JSON as the database would. It feeds them to GameAnalytics and reads every table
 * row through its [DatabaseColumn] members. The config test checks that each listed config file
 * has a known uid, is loaded, and has every data key read by a JSON property, then spot-checks the
 * robin's values.
 */
using BirdGame.Core;
using BirdGameData.Analytics;
using BirdGameData.Core;
using BirdGameData.Serialization;
using BirdGameData.Telemetry;
using System.Reflection;
using Godot;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WelteVik.Generated;
using WelteVikCore.Configuration;
using WelteVikCore.Telemetry;
using Xunit;

namespace BirdGame.Tests.World;

public class DataTests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so the configs are loaded before every test; the
    /// birds table and the enum reads both depend on them.
    /// </summary>
    public DataTests() => GameConstants.PopulateConfigServer(false);

    [Fact]
    public void TelemetryRowsMakeTheAnalyticsTables()
    {
        // The minute offsets set each row's time from this fixed UTC start. The list is not in
        // time order: the s1 photos row at minute 10 comes last.
        var start = new DateTime(2025, 5, 1, 12, 0, 0, DateTimeKind.Utc);
        // One player's two solo sessions, as the game packs its events and the database hands them back.
        TelemetryRowDownload Row(TelemetryEvent ev, string session, int minutes)
        {
            var upload = ev.PackSelf("p1", session, "main 1.0");
            upload.CreatedAtTimeStamp = start.AddMinutes(minutes);
            // Serializing the upload and reading it back as a download row gives the shape the
            // database returns, not the in-memory upload object.
            return JsonConvert.DeserializeObject<TelemetryRowDownload>(JsonConvert.SerializeObject(upload))!;
        }

        var rows = new List<TelemetryRowDownload>
        {
            Row(new TelemetryEventLobbyJoined { PlayerCount = 1, LobbyId = 0, IsOwner = true, LobbySettings = new LobbySettings() }, "s1", 0),
            Row(new TelemetryEventAppStopped(), "s1", 30),
            Row(new TelemetryEventLobbyJoined { PlayerCount = 1, LobbyId = 0, IsOwner = true, LobbySettings = new LobbySettings() }, "s2", 60),
            Row(new TelemetryEventStarsGained { GainedStars = 2, GuidebookPhotoInfo = new GuidebookPhotoInfo { BirdSpecies = BirdSpeciesEnum.Robin, Pose = GuidebookPose.Side } }, "s2", 70),
            Row(new TelemetryEventCheatUsed("givemoney"), "s2", 80),
            Row(new TelemetryEventPhotosDeveloped { CountPhotosDeveloped = 3, GuidebookQualifyingPhotos = 2 }, "s1", 10),
            Row(new TelemetryEventPhotosDeveloped { CountPhotosDeveloped = 4, GuidebookQualifyingPhotos = 3 }, "s2", 75),
        };

        // The columns of a row are its [DatabaseColumn] members, as the database layer reads them.
        static Dictionary<string, object?> Columns(BaseAnalytics row) => row.GetType()
            .GetMembers(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy)
            .Select(m => (Column: m.GetCustomAttribute<DatabaseColumnAttribute>(), Member: m))
            .Where(c => c.Column != null)
            .ToDictionary(c => c.Column!.Name, c => c.Member switch
            {
                FieldInfo field => field.GetValue(row),
                PropertyInfo property => property.GetValue(row),
                _ => null
            });

        // Each table becomes a name mapped to its rows as column-name dictionaries; a repeated
        // table or column name would make ToDictionary throw.
        var tables = new GameAnalytics(rows).GetTableNamesAndValues()
            .ToDictionary(t => t.Item1, t => t.Item2.Select(Columns).ToList());

        var player = Assert.Single(tables["players"]);
        Assert.Equal("p1", player["player_id"]);
        // Two sessions, s1 and s2, each with one lobby join.
        Assert.Equal(2, player["number_of_sessions"]);
        Assert.Equal(2, player["number_of_lobbies_joined"]);
        Assert.Equal(2, player["stars_gained"]);
        Assert.Equal(1, player["cheats_used"]);
        // Qualifying photos are summed over both sessions: 2 + 3 = 5.
        Assert.Equal(5, player["number_of_guidebook_qualified_photos"]);
        // Sorting drops any dependence on row order; s1 starts first, s2 last.
        Assert.Equal(new[] { "s1 First", "s2 Last" }, tables["sessions"].Select(s => $"{s["session_id"]} {s["player_session_kind"]}").Order());
        // Each solo join with LobbyId 0 still yields its own lobby row, numbered per player.
        Assert.Equal(new[] { "SinglePlayer:p1_0", "SinglePlayer:p1_1" }, tables["lobbies"].Select(l => (string)l["lobby_id"]!).Order());
        Assert.All(tables["lobbies"], l => Assert.Equal("p1", l["player_id"]));
        // One row per bird species config, even species with no events.
        Assert.Equal(ConfigServer.Instance.GetAllInstancesOfType<BirdSpecies>().Count(), tables["birds"].Count);
        // The robin's 2 come from the single stars-gained event.
        Assert.Equal(2, tables["birds"].Single(b => (string)b["bird_name"]! == "Robin")["total_stars_gained"]);
        var cheat = Assert.Single(tables["cheats"]);
        Assert.Equal("givemoney", cheat["command"]);
        Assert.Equal(1, cheat["number_of_cheats_used_by_player"]);
    }
}

public class ConfigTests
{
    public ConfigTests() => GameConstants.PopulateConfigServer(false);

    [Fact]
    public void EveryConfigIsReadWholeAndThroughItsEnum()
    {
        var root = ProjectSettings.GlobalizePath("res://");
        // Each non-blank line is a config path relative to the project root.
        foreach (var file in File.ReadAllLines(Path.Combine(root, "AllConfigs.txt")).Where(l => l.Trim() != ""))
        {
            var json = JObject.Parse(File.ReadAllText(Path.Combine(root, file)));
            var uid = json["uid"]!.Value<uint>();
            // The file name is the failure message, so a bad uid names its file.
            Assert.True(Enum.IsDefined((AnyConfigEnum)uid), file);
            var config = ConfigServer.Instance.GetInstanceUntyped(uid);
            Assert.NotNull(config);
            // Member names the config type reads, public or not; members without the attribute add
            // only a null entry.
            var read = config.GetType().GetMembers(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Select(m => m.GetCustomAttribute<JsonPropertyAttribute>()?.PropertyName).ToHashSet();
            // Every key is prefixed with its file, so a failure lists which file has an unread
            // key; the split recovers the bare key for the lookup.
            Assert.Empty(((JObject)json["data"]!).Properties().Select(p => $"{file}: {p.Name}").Where(k => !read.Contains(k.Split(": ")[1])));
        }

        // Read through its enum, nested values and references included (BirdSpecies/Robin.json).
        var robin = BirdSpeciesEnum.Robin.Read()!;
        // The enum read returns the same instance the config server holds, not a copy.
        Assert.Same(ConfigServer.Instance.GetInstanceUntyped((uint)BirdSpeciesEnum.Robin), robin);
        Assert.Equal(new Vector2(0.05f, 0.1f), robin.Dimensions.PerchedSide.HeadOffset);
        Assert.Equal(new RandomizedBirdStat(8, 4), robin.StatLingerTime);
        Assert.Equal(0.5f, robin.NormalizedPerchPreference(PerchPointTypeEnum.Tree));
        // The robin's rarity reference is resolved to its config.
        Assert.Equal(6, robin.Rarity.ReadOrDefault().CountPerPool);
        Assert.Equal("res://Art/Sounds/Birds/Robin/tweet_2.ogg", robin.TweetSounds[1].Path);
    }
}
