// Replaces the studio framework: developer-console commands (an invoke word and an action over the typed arguments).
using System;
using System.Linq;

namespace WelteVikCore.ArgumentParsing;

public partial class ConsoleCommand
{
    public enum Validity
    {
        /// <summary>The line is not this command.</summary>
        None,

        /// <summary>The line starts with this command's invoke word.</summary>
        Valid,
    }

    private readonly Action<PositionalArgumentList> _run;

    /// <summary>The first word of a console line that runs this command, e.g. "spawn".</summary>
    public string InvokeWord { get; }

    public ConsoleCommand(string invokeWord, Action<PositionalArgumentList> run)
    {
        InvokeWord = invokeWord;
        _run = run;
    }

    /// <summary>Valid when the first token is the invoke word, ignoring case.</summary>
    public Validity GetValidity(string[] tokens)
    {
        return tokens.Length > 0 && string.Equals(tokens[0], InvokeWord, StringComparison.OrdinalIgnoreCase)
            ? Validity.Valid
            : Validity.None;
    }

    /// <summary>
    /// Runs the command with the tokens after the invoke word as its arguments. Returns null on
    /// success, or the error message when an argument is missing or malformed or the command
    /// throws.
    /// </summary>
    public string? Run(string[] tokens)
    {
        var arguments = new PositionalArgumentList(tokens.Skip(1).ToArray());
        try
        {
            _run(arguments);
            return null;
        }
        catch (ArgumentParseException e)
        {
            return $"{InvokeWord}: {e.Message}";
        }
        catch (Exception e)
        {
            return $"{InvokeWord} failed: {e.GetType().Name}: {e.Message}";
        }
    }

    public override string ToString() => InvokeWord;
}
