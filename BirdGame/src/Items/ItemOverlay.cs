using Godot;
using WelteVikGodot.Extensions;

namespace BirdGame.Items;


public abstract partial class ItemOverlay : Control {
    public abstract void SetupWithItem(ClientItem item);

    #if TOOLS
    private void _ValidateProperty(Godot.Collections.Dictionary property) => this.UpdateExportedProperties(property);
    #endif
}
