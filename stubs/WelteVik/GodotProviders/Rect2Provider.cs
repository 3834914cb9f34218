// Replaces the studio framework: a screen rectangle read through a function, e.g. a control's live global rect.
using System;
using Godot;
using WelteVikGodot.Core;

namespace WelteVikGodot.Providers;

public partial class Rect2Provider : ValueProvider<Rect2>
{
    public Rect2Provider()
    {
    }

    public Rect2Provider(Rect2 value) : base(value)
    {
    }

    public Rect2Provider(Func<Rect2> provider) : base(provider)
    {
    }
}
