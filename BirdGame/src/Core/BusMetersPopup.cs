/*
 * Shows one meter per audio bus while the popup is open, rebuilding them all when opened and on
 * every bus layout change; the handler is subscribed on open and removed on close.
 */
using BirdGame.UI;
using Godot;
using WelteVikGodot.Core;

namespace BirdGame.Core
{
    public partial class BusMetersPopup : PopupController
    {
        readonly CachedPackedScene<BusMeter> _busMeter = new CachedPackedScene<BusMeter>("res://Scenes/UI/BusMeter.tscn");

        protected override void OnPopupOpened()
        {
            BuildBusMeters();

            AudioServer.BusLayoutChanged += BuildBusMeters;
        }

        void BuildBusMeters()
        {
            // Old meters are queued for freeing first, so each rebuild replaces the set instead of
            // appending to it.
            this.QueueFreeAllChildren();
            for (int i = 0; i < AudioServer.BusCount; i++)
            {
                var meter = _busMeter.LoadAndInstantiate();
                meter.Initialize(i);

                CallDeferred(Node.MethodName.AddChild, meter);
            }
        }

        protected override void OnPopupClosed()
        {
            AudioServer.BusLayoutChanged -= BuildBusMeters;
        }

        public override void AfterProcess(double delta)
        {
        }

        public override Control GetDefaultFocusNode()
        {
            return this;
        }
    }
}
