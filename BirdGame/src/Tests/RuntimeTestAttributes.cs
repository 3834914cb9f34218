using System;

namespace BirdGame.Tests;

/// <summary>
/// Marks a class whose tests run inside the running game, where configs and resources are loaded.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class RuntimeUnitTestClassAttribute : Attribute
{
}

/// <summary>
/// Marks a public parameterless method of a RuntimeUnitTestClass as one test.
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
public class RuntimeTestAttribute : Attribute
{
}
