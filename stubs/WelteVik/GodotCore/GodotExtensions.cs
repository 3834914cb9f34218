// Replaces the studio framework: extension methods on Godot nodes, maths types, resources and input.
using System;
using System.Collections.Generic;
using System.Linq;
using Godot;
using WelteVikCore.Core;

namespace WelteVikGodot.Core;

public static partial class GodotExtensions
{
    /// <summary>Not null, not freed and not queued for freeing.</summary>
    public static bool IsValid(this GodotObject? godotObject)
    {
        return godotObject != null && GodotObject.IsInstanceValid(godotObject) &&
               !(godotObject is Node node && node.IsQueuedForDeletion());
    }

    public static bool IsValidAndInsideTree(this Node? node) => node.IsValid() && node!.IsInsideTree();

    /// <summary>Whether this peer has authority over the node; false (instead of an engine error) when it is not in a tree.</summary>
    public static bool IsMultiplayerAuthoritySafe(this Node? node) =>
        node.IsValidAndInsideTree() && node!.IsMultiplayerAuthority();

    /// <summary>This peer's id, or null when there is no multiplayer peer.</summary>
    public static int? GetUniqueIdSafe(this MultiplayerApi? multiplayer)
    {
        if (multiplayer == null || !multiplayer.HasMultiplayerPeer())
        {
            return null;
        }

        return multiplayer.GetUniqueId();
    }

    public static void QueueFreeAllChildren(this Node node)
    {
        foreach (var child in node.GetChildren())
        {
            child.QueueFree();
        }
    }

    /// <summary>Every node below this one, depth first, parents before their children.</summary>
    public static IEnumerable<Node> GetAllDescendants(this Node node, bool includeInternal = false)
    {
        var found = new List<Node>();
        AddDescendants(node, includeInternal, found);
        return found;
    }

    private static void AddDescendants(Node node, bool includeInternal, List<Node> found)
    {
        foreach (var child in node.GetChildren(includeInternal))
        {
            found.Add(child);
            AddDescendants(child, includeInternal, found);
        }
    }

    /// <summary>The first node below this one (depth first) that is a T, or null.</summary>
    public static T? FindInDescendants<T>(this Node node) where T : class =>
        node.GetAllDescendants(true).OfType<T>().FirstOrDefault();

    /// <summary>The nearest ancestor that is a T and passes predicate, or null.</summary>
    public static T? ClimbAncestorsUntil<T>(this Node node, Func<T, bool> predicate) where T : class
    {
        for (var current = node.GetParent(); current != null; current = current.GetParent())
        {
            if (current is T candidate && predicate(candidate))
            {
                return candidate;
            }
        }

        return null;
    }

    /// <summary>Moves and sizes the control so that its global rect is rect.</summary>
    public static void SetGlobalRect(this Control control, Rect2 rect)
    {
        control.GlobalPosition = rect.Position;
        control.Size = rect.Size;
    }

    public static Rect2 Lerp(this Rect2 from, Rect2 to, float weight) => new(
        from.Position + (to.Position - from.Position) * weight,
        from.Size + (to.Size - from.Size) * weight);

    /// <summary>Whether point lies inside the rect (edges at the end excluded), like Rect2.HasPoint.</summary>
    public static bool Contains(this Rect2 rect, Vector2 point) =>
        point.X >= rect.Position.X && point.Y >= rect.Position.Y &&
        point.X < rect.Position.X + rect.Size.X && point.Y < rect.Position.Y + rect.Size.Y;

    /// <summary>Each component truncated towards zero.</summary>
    public static Vector2I ToVector2I(this Vector2 vector) => new((int)vector.X, (int)vector.Y);

    public static string ToCommaSeparatedString(this Vector3 vector) =>
        FormattableString.Invariant($"{vector.X:0.###}, {vector.Y:0.###}, {vector.Z:0.###}");

    public static bool IsValidFrameIndex(this Sprite3D sprite, int frame) => frame >= 0 && frame < sprite.Hframes * sprite.Vframes;

    /// <summary>ResourceLoader.Load of this path as a T.</summary>
    public static T LoadTyped<T>(this string path) where T : class => SecretResourceLoader.LoadTyped<T>(path);

    /// <summary>ResourceLoader.Load of this path as a T, or null when it does not load as one.</summary>
    public static T? LoadResource<T>(this string path) where T : Resource => ResourceLoader.Load<T>(path);

    /// <summary>The events bound to the action named by this string in the InputMap (none for an unknown action).</summary>
    public static IEnumerable<InputEvent> GetInputEventsForAction(this string actionName)
    {
        return InputMap.HasAction(actionName) ? InputMap.ActionGetEvents(actionName).ToList() : new List<InputEvent>();
    }

    /// <summary>
    /// The image's pixels as 8-bit blue, green, red, alpha, bottom row first: the layout of a
    /// Windows device-independent bitmap.
    /// </summary>
    public static byte[] GetBgraBytesOfFlippedImage(this Image image)
    {
        var rgba = (Image)image.Duplicate();
        if (rgba.GetFormat() != Image.Format.Rgba8)
        {
            rgba.Convert(Image.Format.Rgba8);
        }

        int width = rgba.GetWidth();
        int height = rgba.GetHeight();
        byte[] source = rgba.GetData();
        byte[] result = new byte[width * height * 4];
        for (int y = 0; y < height; y++)
        {
            int sourceRow = y * width * 4;
            int targetRow = (height - 1 - y) * width * 4;
            for (int x = 0; x < width * 4; x += 4)
            {
                result[targetRow + x] = source[sourceRow + x + 2];
                result[targetRow + x + 1] = source[sourceRow + x + 1];
                result[targetRow + x + 2] = source[sourceRow + x];
                result[targetRow + x + 3] = source[sourceRow + x + 3];
            }
        }

        return result;
    }

    /// <summary>
    /// The mean loudness (0 to 1) of the frames the capture has collected since the last call,
    /// taking the louder channel of each frame; null when no frames have arrived.
    /// </summary>
    public static float? GetAverageLinearVolume(this AudioEffectCapture capture)
    {
        int frames = capture.GetFramesAvailable();
        if (frames <= 0 || !capture.CanGetBuffer(frames))
        {
            return null;
        }

        var buffer = capture.GetBuffer(frames);
        if (buffer.Length == 0)
        {
            return null;
        }

        float sum = 0;
        foreach (var frame in buffer)
        {
            sum += Math.Max(Math.Abs(frame.X), Math.Abs(frame.Y));
        }

        return sum / buffer.Length;
    }

    /// <summary>A random point on the top face of the box, in the shape's local space.</summary>
    public static Vector3 GetRandomLocalPointAlongTop(this BoxShape3D box, NoiseBasedRng random)
    {
        var half = box.Size / 2;
        return new Vector3(random.NextFloat(-half.X, half.X), half.Y, random.NextFloat(-half.Z, half.Z));
    }

    public static Vector3 GetRandomLocalPointWithinVolume(this BoxShape3D box, NoiseBasedRng random)
    {
        var half = box.Size / 2;
        return new Vector3(random.NextFloat(-half.X, half.X), random.NextFloat(-half.Y, half.Y), random.NextFloat(-half.Z, half.Z));
    }

    /// <summary>A random point on the top disc of the cylinder, uniform over its area.</summary>
    public static Vector3 GetRandomLocalPointAlongTop(this CylinderShape3D cylinder, NoiseBasedRng random)
    {
        var (x, z) = RandomPointInDisc(cylinder.Radius, random);
        return new Vector3(x, cylinder.Height / 2, z);
    }

    public static Vector3 GetRandomLocalPointWithinVolume(this CylinderShape3D cylinder, NoiseBasedRng random)
    {
        var (x, z) = RandomPointInDisc(cylinder.Radius, random);
        float halfHeight = cylinder.Height / 2;
        return new Vector3(x, random.NextFloat(-halfHeight, halfHeight), z);
    }

    /// <summary>A random point on the curved side of the cylinder.</summary>
    public static Vector3 GetRandomLocalPointAlongSide(this CylinderShape3D cylinder, NoiseBasedRng random)
    {
        float angle = random.NextRadian();
        float halfHeight = cylinder.Height / 2;
        return new Vector3(MathF.Cos(angle) * cylinder.Radius, random.NextFloat(-halfHeight, halfHeight),
            MathF.Sin(angle) * cylinder.Radius);
    }

    private static (float x, float z) RandomPointInDisc(float radius, NoiseBasedRng random)
    {
        float angle = random.NextRadian();
        float distance = radius * MathF.Sqrt(random.NextFloat());
        return (MathF.Cos(angle) * distance, MathF.Sin(angle) * distance);
    }
}
