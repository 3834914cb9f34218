// Replaces the studio framework: a console command's arguments by position, each parsed on demand into the type the command needs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Godot;

namespace WelteVikCore.ArgumentParsing;

/// <summary>Thrown when an argument is missing or cannot be read as the type asked for.</summary>
public partial class ArgumentParseException : Exception
{
    public ArgumentParseException(string message) : base(message)
    {
    }
}

public partial class PositionalArgumentList
{
    private readonly string[] _tokens;

    public PositionalArgumentList(string[] tokens)
    {
        _tokens = tokens;
    }

    public bool HasIndex(int index) => index >= 0 && index < _tokens.Length;

    /// <summary>The argument at index; name only appears in error messages.</summary>
    public PositionalArgument Get(int index, string name) =>
        new(index, name, HasIndex(index) ? _tokens[index] : null);

    public PositionalArgument this[int index] => new(index, null, HasIndex(index) ? _tokens[index] : null);

    /// <summary>The arguments as the user typed them (without the invoke word).</summary>
    public IEnumerable<string> GetUserEnteredTokens() => _tokens;

    public override string ToString() => string.Join(" ", _tokens);
}

/// <summary>One argument; each ParseAs* throws an ArgumentParseException naming the argument when it fails.</summary>
public readonly partial struct PositionalArgument
{
    private readonly int _index;
    private readonly string? _name;
    private readonly string? _token;

    /// <summary>name (may be null) only appears in error messages.</summary>
    public PositionalArgument(int index, string? name, string? token)
    {
        _index = index;
        _name = name;
        _token = token;
    }

    private string Label => _name == null ? $"argument {_index + 1}" : $"{_name} (argument {_index + 1})";

    private string Token => _token ?? throw new ArgumentParseException($"missing {Label}");

    private ArgumentParseException Invalid(string expected) => new($"{Label} should be {expected}, not \"{_token}\"");

    public string ParseAsString() => Token;

    public int ParseAsInt() =>
        int.TryParse(Token, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : throw Invalid("a whole number");

    public uint ParseAsUInt() =>
        uint.TryParse(Token, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : throw Invalid("a positive whole number");

    public ulong ParseAsULong() =>
        ulong.TryParse(Token, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : throw Invalid("a positive whole number");

    public float ParseAsFloat() =>
        float.TryParse(Token, NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : throw Invalid("a number");

    /// <summary>true/false, 1/0, on/off or yes/no.</summary>
    public bool ParseAsBool()
    {
        switch (Token.ToLowerInvariant())
        {
            case "true" or "1" or "on" or "yes":
                return true;
            case "false" or "0" or "off" or "no":
                return false;
            default:
                throw Invalid("true or false");
        }
    }

    /// <summary>Three numbers separated by commas, e.g. "1,2.5,-3" or "(1, 2.5, -3)" in quotes.</summary>
    public Vector3 ParseAsVector3()
    {
        var parts = Token.Trim('(', ')', ' ').Split(',');
        if (parts.Length == 3 &&
            float.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var x) &&
            float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var y) &&
            float.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out var z))
        {
            return new Vector3(x, y, z);
        }

        throw Invalid("a vector x,y,z");
    }

    /// <summary>The option that the argument names, ignoring case, spelled as in options.</summary>
    public string ParseAsSpecificString(params string[] options)
    {
        var token = Token;
        return options.FirstOrDefault(option => string.Equals(option, token, StringComparison.OrdinalIgnoreCase))
               ?? throw Invalid("one of " + string.Join(", ", options));
    }

    public string ParseAsSpecificString(IEnumerable<string> options) => ParseAsSpecificString(options.ToArray());

    /// <summary>A member of TEnum by name (ignoring case) or by number.</summary>
    public TEnum ParseAsEnum<TEnum>() where TEnum : struct, Enum
    {
        if (Enum.TryParse<TEnum>(Token, true, out var value) && Enum.IsDefined(value))
        {
            return value;
        }

        throw Invalid("one of " + string.Join(", ", Enum.GetNames<TEnum>()));
    }

    public override string ToString() => _token ?? string.Empty;
}
