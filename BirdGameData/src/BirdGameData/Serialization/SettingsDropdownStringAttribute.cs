/*
 * Marks a property or field with a dropdown's string options, copied from the given array into a
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BirdGameData.Serialization;

[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
public class SettingsDropdownStringAttribute : Attribute
{
    public List<string> PossibleOptions { get; }

    public SettingsDropdownStringAttribute(string[] options)
    {
        PossibleOptions = options.ToList();
    }
}
