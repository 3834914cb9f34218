/*
 * Opens links clicked in the nearest ancestor RichTextLabel with the system's default handler,
 * using the link meta as the target.
 */
using WelteVikGodot.Core;
using Godot;

namespace BirdGame.UI;

public partial class ClickableHyperlinkParent : Node {
    private readonly CachedAncestor<RichTextLabel> _richTextLabel = new();

    public override void _Ready() {
        var richTextLabel = _richTextLabel.GetOrNull(this);
        if (richTextLabel != null) richTextLabel.MetaClicked += OnLinkClicked;
    }

    private void OnLinkClicked(Variant meta) {
        OS.ShellOpen(meta.AsString());
    }
}
