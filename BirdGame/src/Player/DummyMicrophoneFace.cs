/*
 * Plays its stream into a dynamically created bus that carries a capture effect. While voice
 * transmission is active, it sets the ancestor face's mouth opening from the captured average
 * linear volume. _Process refreshes the transmit flag each frame from push-to-talk or always-on
 * mode, and _PhysicsProcess reads it. The bus is closed when the node leaves the tree.
 */
using BirdGame.Core;
using Godot;
using WelteVikGodot.Core;

namespace BirdGame.Player;

public partial class DummyMicrophoneFace : AudioStreamPlayer {
	private readonly AudioEffectCapture _capture = new();

	private readonly ParentCore _core = new();
	private GameCoreState CoreState => _core.State(this);
	
	private readonly CachedAncestor<PlayerFace> _face = new();
	
	private DynamicBus? _bus;

	private bool _shouldTransmitVoice;
	
	public override void _EnterTree() {
		_bus = DynamicBus.CreateAndOpen();
		Bus = _bus.BusName;
		AudioServer.SetBusSend(_bus.BusIndex, "Null");
		AudioServer.AddBusEffect(_bus.BusIndex, _capture);
		Play();
	}
	
	public override void _Process(double delta) {
		var voiceMode = CoreState.SerializedState.Settings.VoiceMode;
		_shouldTransmitVoice = CoreState.Input.Raw.IsActionPressed(StringNameCache.PushToTalk) ||
		                       voiceMode == BirdGameData.Serialization.VoiceMode.AlwaysOn;
	}

	public override void _PhysicsProcess(double delta) {
		if (!_shouldTransmitVoice) {
			return;
		}
		
		var maybeMouthOpenAmount = _capture.GetAverageLinearVolume();
		// When the capture yields no volume value, the call is skipped and the mouth keeps its
		// previous opening.
		if (_face.GetOrNull(this) is {} face && maybeMouthOpenAmount.HasValue) {
			face.Mouth.SetMouthOpenAmount(maybeMouthOpenAmount.Value);
		}
	}
	
	public override void _ExitTree() {
		_bus?.Close();
	}
}
