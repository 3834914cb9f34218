/*
 * Shows a table of the session's players, one column per field, rebuilt from the world's player
 * list every frame. String columns show name and ping, and a slider column sets each player's
 * local volume. Kick and ban button columns are added only when this peer passes
 * IsMultiplayerAuthoritySafe. Columns are made from a cached scene, kept in _columns and fed the
 * same row array on each refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BirdGame.Player;
using BirdGame.UI;
using BirdGameData.Core;
using BirdGameData.Serialization;
using BirdGameData.Telemetry;
using Godot;
using WelteVik.Generated;
using WelteVikGodot.Core;

namespace BirdGame.Core;

public partial class SessionInfoPanel : Control
{
    private readonly CachedPackedScene<TableColumn> _tableColumnPrefab = new ("res://Scenes/UI/TableColumn.tscn");
    private readonly CachedPackedScene<BanConfirmModal> _banPopup = new ("res://Scenes/UI/BanConfirmModal.tscn");
    private readonly List<TableColumn> _columns = new ();

    private readonly ParentCore _core = new ();
    
    private GameCoreState CoreState => _core.State(this);
    private WorldState State => _core.State(this).WorldState;

    public override void _Ready()
    {
        // Clears any children saved in the scene so only the columns built below remain.
        this.QueueFreeAllChildren();
        
        AddStringColumn(CoreState.TranslatedFromId(LocalizationTableIds.LOOT_DISPLAYNAME), data => data.Name);
        AddStringColumn(CoreState.TranslatedFromId(LocalizationTableIds.LOADINGSCREEN_PING), data => data.Ping);
        AddSliderColumn(CoreState.TranslatedFromId(LocalizationTableIds.ESCAPEMENU_SETTINGS_GAME_VOLUME), 
            new SliderValues{Max = 1.0f, Min = 0.0f, Step = .01f, RoundToWholeNumbers = false},
            data => data.Volume, 
            (data, newValue) => CoreState.SerializedState.Settings.SetPlayerVolume(data.SteamId, newValue),
            data => data.SteamId == SteamWrapper.Instance.GetSteamId());

        if (this.IsMultiplayerAuthoritySafe())
        {
            AddButtonColumn(CoreState.TranslatedFromId(LocalizationTableIds.HANDLEMULTIPLAYERSIGNALS_KICK), data =>
                {
                    LocalClient.Print($"Kicking {data.SteamId}");
                    // The null-conditional skips the kick when there is no world state.
                    State?.Host.KickPlayerById(data.SteamId);
                }, data => data.SteamId == SteamWrapper.Instance.GetSteamId());
            
            AddButtonColumn(CoreState.TranslatedFromId(LocalizationTableIds.HANDLEMULTIPLAYERSIGNALS_BAN),
                data =>
                {
                    // The ban only happens when the popup's confirm callback runs. It then kicks
                    // the player, records the id in the save file's ban list, marks the save dirty
                    // so it gets written, and sends telemetry.
                    CoreState.PopupManager.OpenPopup(_banPopup, this).Initialize(
                        SteamWrapper.Instance.GetFriendPersonaName(data.SteamId),
                        () =>
                        {
                            LocalClient.Print($"Banning {data.SteamId}");
                            State?.Host.KickPlayerById(data.SteamId);
                            CoreState.SerializedState.SaveFile.BannedIds.Add(data.SteamId);
                            CoreState.SerializedState.SaveFileDirty = true;
                            CoreState.Telemetry.Send(new TelemetryEventPlayerBanned { BannedPlayerSteamId = data.SteamId });
                        });
                }, data => data.SteamId == SteamWrapper.Instance.GetSteamId());
        }
        
        // Deferred because the columns themselves are added with deferred calls, so they exist
        // before the first fill.
        CallDeferred(MethodName.RefreshData);
    }

    public override void _Process(double delta)
    {
        RefreshData();
    }

    private void RefreshData()
    {
        // Without a world there are no rows, and the columns keep whatever they showed last.
        if (State == null)
        {
            return;
        }
        
        // Builds one row per peer in the player list: the SteamId comes from the controller, name
        // and ping are looked up by peer id, and volume comes from saved settings.
        SessionPlayerData[] playersData = (from playerInfo in State.PlayerList.IdsAndPlayers() 
            let peerId = playerInfo.Item1 
            let playerController = playerInfo.Item2 
            select new SessionPlayerData(playerController.SteamId, 
                State.PlayerList.GetNameOfPeer(peerId),
                State.PlayerList.GetPingOfPeer(peerId), 
                CoreState.SerializedState.Settings.GetPlayerVolume(playerController.SteamId))).ToArray();
        
        foreach (TableColumn column in _columns)
        {
            column.ShowData(playersData);
        }
    }

    public void AddStringColumn(TranslatedString title, Func<SessionPlayerData, Variant> getContent)
    {
        CreateColumn(title).SetStringContentFunction(getContent);
    }

    public void AddSliderColumn(TranslatedString title, SliderValues sliderValues, Func<SessionPlayerData, Variant> getContent,
        Action<SessionPlayerData, float> onSet, Func<SessionPlayerData, bool> shouldOmit)
    {
        CreateColumn(title).SetSliderContentFunction(getContent, onSet, sliderValues, shouldOmit);
    }

    public void AddButtonColumn(TranslatedString buttonText, Action<SessionPlayerData> onPress, Func<SessionPlayerData, bool> shouldOmit)
    {
        // Button columns get an empty header; the label goes on each row's button instead.
        CreateColumn(TranslatedString.Empty).SetButtonContentFunction(buttonText, onPress, shouldOmit);
    }

    private TableColumn CreateColumn(TranslatedString title)
    {
        TableColumn column = _tableColumnPrefab.LoadAndInstantiate();
        column.SetTitle(title);
        _columns.Add(column);
        // The column is added to the tree later, so the caller can configure it before it enters
        // the tree.
        CallDeferred(Node.MethodName.AddChild, column);
        return column;
    }
}
