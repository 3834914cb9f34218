// Replaces the studio framework: debug settings whose [DebugValue] members become developer-console commands.
using System;
using System.Collections.Generic;
using System.Reflection;
using WelteVikCore.ArgumentParsing;
using WelteVikCore.Core;

namespace WelteVikGodot.Core;

/// <summary>Makes a field or property settable from the console under the given command name.</summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public partial class DebugValueAttribute : Attribute
{
    public string Name { get; }

    public DebugValueAttribute(string name)
    {
        Name = name;
    }
}

public abstract partial class WelteVikDebugger
{
    /// <summary>Raised after one of this debugger's commands ran, with its name and arguments.</summary>
    public event Action<string, PositionalArgumentList>? CommandRan;

    /// <summary>
    /// One command per [DebugValue] member. With no argument a bool member is toggled and any
    /// other member's value is printed; with an argument the member is set to it (a bool accepts
    /// true/false, 1/0, on/off, yes/no). Each run prints the value and raises CommandRan.
    /// </summary>
    public IEnumerable<ConsoleCommand> GenerateConsoleCommands()
    {
        foreach (var member in Reflection.GetAllMembersInTypeWithAttribute<DebugValueAttribute>(GetType()))
        {
            if (member is not (FieldInfo or PropertyInfo))
            {
                continue;
            }

            var name = member.GetCustomAttribute<DebugValueAttribute>()!.Name;
            var info = new FieldOrPropertyInfo(member);
            yield return new ConsoleCommand(name, args => RunCommand(name, info, args));
        }
    }

    private void RunCommand(string name, FieldOrPropertyInfo info, PositionalArgumentList args)
    {
        var type = info.AssociatedType()!;
        if (args.HasIndex(0))
        {
            info.SetValue(this, Parse(args.Get(0, name), type));
        }
        else if (type == typeof(bool))
        {
            info.SetValue(this, !(bool)info.GetValue(this)!);
        }

        LocalClient.Print($"{name} = {info.GetValue(this)}");
        CommandRan?.Invoke(name, args);
    }

    private static object? Parse(PositionalArgument argument, Type type)
    {
        if (type == typeof(bool)) return argument.ParseAsBool();
        if (type == typeof(int)) return argument.ParseAsInt();
        if (type == typeof(uint)) return argument.ParseAsUInt();
        if (type == typeof(ulong)) return argument.ParseAsULong();
        if (type == typeof(float)) return argument.ParseAsFloat();
        if (type == typeof(double)) return (double)argument.ParseAsFloat();
        if (type == typeof(Godot.Vector3)) return argument.ParseAsVector3();
        if (type.IsEnum)
        {
            var text = argument.ParseAsString();
            if (Enum.TryParse(type, text, true, out var value) && Enum.IsDefined(type, value!))
            {
                return value;
            }

            throw new ArgumentParseException($"expected one of {string.Join(", ", Enum.GetNames(type))}, not \"{text}\"");
        }

        return FieldOrPropertyInfo.ConvertTo(argument.ParseAsString(), type);
    }
}
