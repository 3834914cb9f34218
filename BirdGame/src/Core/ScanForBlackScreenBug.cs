using BirdGameData.Serialization;
using BirdGameData.Telemetry;
using Godot;
using WelteVik.Generated;

namespace BirdGame.Core;

/// <summary>
/// The game has a weird issue where sometimes the screen is black. We don't know why this happens, but this will at least detect that it happens and capture a screenshot and send
/// it in telemetry so we know when it is happening.
/// </summary>
public partial class ScanForBlackScreenBug : Node
{
	private readonly ParentCore _parentCore = new();
	private bool _hasScanned;
	private float _timer = 2;

	private GameCoreState CoreState => _parentCore.State(this);

	public override void _Process(double delta)
	{
		if (_hasScanned)
		{
			return;
		}

		if (CoreState.PopupManager.IsPopupOpen)
		{
			return;
		}

		if (CoreState.LoadingStatus.ShouldShowLoadingScrim)
		{
			return;
		}

		// This countdown only runs while no popup or loading scrim is showing; it pauses rather
		// than restarts.
		if (_timer > 0)
		{
			_timer -= (float)delta;
			return;
		}

		DoScan();
	}

	private void DoScan()
	{
		// Set first so the scan runs only once per node, whatever it finds.
		_hasScanned = true;
		var img = GetViewport().GetTexture().GetImage();
		var total = 0;
		var blackSampleCount = 0;
		var width = img.GetWidth();
		var height = img.GetHeight();
		// Samples roughly a 100x100 grid; e.g. 1920x1080 steps by 19 and 10.
		var stepX = Mathf.Max(1, width / 100);
		var stepY = Mathf.Max(1, height / 100);
		for (var i = 0; i < width; i += stepX)
		{
			for (var j = 0; j < height; j += stepY)
			{
				total++;
				var pixel = img.GetPixel(i, j);
				if (pixel.R == 0 && pixel.G == 0 && pixel.B == 0)
				{
					blackSampleCount++;
				}
			}
		}

		// Over a quarter of samples being exactly black counts as a black screen.
		if (blackSampleCount > total / 4)
		{
			// Shrinks the screenshot in place before encoding.
			img.Resize(160, 90);
			CoreState.Telemetry.Send(new TelemetryEventErrorBlackScreen
			{
				Screenshot = SerializedImage.SerializeWebP(img),
			});
			ShowErrorMessage();
		}
	}

	private void ShowErrorMessage()
	{
		CoreState.ShowErrorMessage(CoreState.TranslatedFromId(LocalizationTableIds.ErrorBlackScreenTitle), CoreState.TranslatedFromId(LocalizationTableIds.ErrorBlackScreenDescription), null);
	}
}
