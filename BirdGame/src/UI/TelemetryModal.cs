/*
 * Asks the player in a popup whether to allow telemetry. Either button stores the choice in
 * settings, marks the telemetry question as answered in the save file, writes both settings and
 * save file, and then closes the popup.
 */
using BirdGameData.Serialization;
using Godot;
using WelteVikGodot.Core;

namespace BirdGame.UI;

[ScriptPath("res://Scripts/UI/TelemetryModal.cs")]
public partial class TelemetryModal : PopupController
{
    private readonly CachedNode<Button> _consentButton = new(new NodePath("Panel/VBoxContainer/HBoxContainer/Consent"));
    private readonly CachedNode<Button> _denyButton = new(new NodePath("Panel/VBoxContainer/HBoxContainer/Deny"));

    /// <summary>
    /// The consent button gets the initial focus, so confirming straight away with the keyboard
    /// consents.
    /// </summary>
    public override Control GetDefaultFocusNode()
    {
        return _consentButton.Get(this);
    }

    protected override void OnPopupOpened()
    {
        _consentButton.Get(this).Pressed += ConsentToTelemetry;
        _denyButton.Get(this).Pressed += DenyTelemetry;
    }

    private void DenyTelemetry()
    {
        CoreState.SerializedState.Settings.AllowTelemetry = false;
        FinishTelemetryFlow();
    }

    /// <summary>
    /// This is the end step shared by both choices. The finished flag records that the question was
    /// answered whatever the answer was.
    /// </summary>
    private void FinishTelemetryFlow()
    {
        // The flag is set before saving so that the save file written below already contains it.
        CoreState.SerializedState.SaveFile.HasFinishedTelemetryFlow = true;
        CoreState.SerializedState.SaveSettings();
        CoreState.SerializedState.SaveSaveFile();
        ClosePopup();
    }

    private void ConsentToTelemetry()
    {
        CoreState.SerializedState.Settings.AllowTelemetry = true;
        FinishTelemetryFlow();
    }

    protected override void OnPopupClosed()
    {
    }

    public override void AfterProcess(double delta)
    {
        
    }
}
