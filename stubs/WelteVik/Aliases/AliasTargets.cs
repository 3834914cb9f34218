// Replaces the studio framework: types that the game's files name only in using aliases (nothing uses them, but an alias must resolve).
namespace WelteVik.Runtime
{
    /// <summary>The base of the framework's runtime components; the generated enum files alias it without using it.</summary>
    public abstract partial class Component
    {
    }
}

namespace WelteVikCore
{
    /// <summary>The framework's object extension methods; the game aliases the class without calling any.</summary>
    public static partial class ObjectExtensions
    {
    }
}
