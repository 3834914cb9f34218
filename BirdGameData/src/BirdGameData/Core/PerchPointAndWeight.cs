/*
 * Pairs a perch point type with a float weight, read from the perch_point and weight JSON keys.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Godot;
using Newtonsoft.Json;
using WelteVik.Generated;
using WelteVikCore.Configuration;
using WelteVikCore.Core;
using WelteVikGodot.Configuration;
using Array = Godot.Collections.Array;
//source=PerchPointAndWeightGenerated.cs,config=PerchPointAndWeight


namespace BirdGameData.Core;

/// <summary>
/// The deserialized version of a 'PerchPointAndWeight' config
/// </summary>
public record struct PerchPointAndWeight([property: JsonProperty("perch_point")] PerchPointTypeEnum PerchPointType, [property: JsonProperty("weight")] float Weight)
{
    /// <summary>
    /// For example, a weight of 2 prints the type followed by "(weight: 2)".
    /// </summary>
    public override string ToString() => $"{PerchPointType} (weight: {Weight})";
}
