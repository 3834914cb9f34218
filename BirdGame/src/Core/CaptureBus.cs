/*
 * Splices a new audio bus between its parent AudioStreamPlayer and that player's previous bus,
 * adds a capture effect to it, and measures loudness. Each physics frame, LoadWindow copies
 * captured stereo frames into a 1024-slot ring buffer, keeping the louder channel's absolute
 * value. PeakVolume and AverageVolume are then taken over the whole ring. The bus is opened in
 * _EnterTree and closed in _ExitTree.
 */
using Godot;
using System;
using System.Linq;
using WelteVikGodot.Core;

namespace BirdGame.Core
{
	public partial class CaptureBus : Node
	{
		private readonly CachedAncestor<AudioStreamPlayer> _audioPlayer = new();

		private readonly AudioEffectCapture _capture = new();
		/// <summary>
		/// Ring buffer: unwritten slots stay zero, so the average is diluted until 1024 samples
		/// have arrived.
		/// </summary>
		private float[] _window = new float[1024 * 1];
		private int _windowPosition = 0;
		private DynamicBus? _bus;

		public float PeakVolume { get; private set; }
		public float AverageVolume { get; private set; }
		public string? BusName => _bus?.BusName;

		public override string[] _GetConfigurationWarnings()
		{
			if (_audioPlayer.GetOrNull(this) == null)
			{
				return new[] { "Expects a parent AudioStreamPlayer" };
			}

			return Array.Empty<string>();
		}

		public void SetBusVolumeLinear(float linearVolume)
		{
			if (_bus != null)
			{
				AudioServer.SetBusVolumeLinear(_bus.BusIndex, linearVolume);
			}
		}

		public override void _EnterTree()
		{
			_bus = DynamicBus.CreateAndOpen();
			var parent = _audioPlayer.GetOrNull(this);

			if (parent != null)
			{
				// The send is set while parent.Bus still names the old bus, so the player's audio
				// keeps reaching it.
				AudioServer.SetBusSend(_bus.BusIndex, parent.Bus);
				parent.Bus = _bus.BusName;
				AudioServer.AddBusEffect(_bus.BusIndex, _capture);
			}
			else
			{
				LocalClient.Error($"{Name} does not have an AudioPlayer3D above it in the hierarchy");
			}
		}

		public override void _ExitTree()
		{
			_bus?.Close();
		}

		public override void _PhysicsProcess(double delta)
		{
			LoadWindow();
			AverageVolume = CalculateWindowAverage();
			PeakVolume = _window.Max();
		}

		private void LoadWindow()
		{
			if (!_capture.CanGetBuffer(1))
			{
				return;
			}
			// For example, 1500 available frames give a 1024-frame read, and the rest waits for
			// the next tick.
			int bufferSize = Math.Min(1024, _capture.GetFramesAvailable());
			var buffer = _capture.GetBuffer(bufferSize);
			if (buffer.Length == 0)
			{
				return;
			}

			for (int i = 0; i < bufferSize; i++)
			{
				var absFrame = buffer[i].Abs();
				_window[_windowPosition] = Math.Max(absFrame.X, absFrame.Y);
				_windowPosition += 1;
				_windowPosition %= _window.Length;
			}
		}

		private float CalculateWindowAverage()
		{
			return _window.Sum() / _window.Length;
		}

		public void SendBusTo(StringName busName)
		{
			if (_bus != null)
			{
				AudioServer.SetBusSend(_bus.BusIndex, busName);
			}
			else
			{
				LocalClient.Error("Attempted to set bus on a CaptureBus that isn't setup yet");
			}
		}
	}
}
