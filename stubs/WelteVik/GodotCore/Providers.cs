// Replaces the studio framework: values read through a function that can be swapped later (e.g. a node's live position).
using System;
using Godot;

namespace WelteVikGodot.Core;

/// <summary>Value calls the current provider each time it is read.</summary>
public partial class ValueProvider<T>
{
    private Func<T> _provider;

    public ValueProvider() : this(default(T)!)
    {
    }

    /// <summary>Gives value until SetProvider is called.</summary>
    public ValueProvider(T value)
    {
        _provider = () => value;
    }

    protected ValueProvider(Func<T> provider)
    {
        _provider = provider;
    }

    public T Value => _provider();

    public void SetProvider(Func<T> provider)
    {
        _provider = provider;
    }

    public static implicit operator T(ValueProvider<T> provider) => provider.Value;

    public override string ToString() => Value?.ToString() ?? string.Empty;
}

public partial class BoolProvider : ValueProvider<bool>
{
    public BoolProvider()
    {
    }

    public BoolProvider(bool value) : base(value)
    {
    }

    public BoolProvider(Func<bool> provider) : base(provider)
    {
    }
}

public partial class StringProvider : ValueProvider<string>
{
    public StringProvider() : base(string.Empty)
    {
    }
}

public partial class Vector3Provider : ValueProvider<Vector3>
{
    public Vector3Provider()
    {
    }

    public Vector3Provider(Vector3 value) : base(value)
    {
    }

    public Vector3Provider(Func<Vector3> provider) : base(provider)
    {
    }
}
