// Stand-in for the Godot engine's C# API: Curve3D (Bezier paths sampled by distance) and Gradient.
namespace Godot;

public partial class Curve3D : Resource
{
    private readonly List<(Vector3 Position, Vector3 In, Vector3 Out)> _points = new();
    private List<Vector3> _baked;
    private List<float> _bakedDistances;
    private bool _closed;
    private float _bakeInterval = 0.2f;

    public bool Closed
    {
        get => _closed;
        set
        {
            _closed = value;
            _baked = null;
        }
    }

    /// <summary>Adds a point with its in and out handles (relative to the point).</summary>
    public void AddPoint(Vector3 position, Vector3? @in = null, Vector3? @out = null, int index = -1)
    {
        var point = (position, @in ?? Vector3.Zero, @out ?? Vector3.Zero);
        if (index < 0 || index >= _points.Count)
            _points.Add(point);
        else
            _points.Insert(index, point);
        _baked = null;
    }

    /// <summary>The length of the path along its Bezier segments.</summary>
    public float GetBakedLength()
    {
        Bake();
        return _bakedDistances.Count == 0 ? 0f : _bakedDistances[^1];
    }

    /// <summary>The point at <paramref name="offset"/> along the path (clamped to its ends).</summary>
    public Vector3 SampleBaked(float offset = 0f, bool cubic = false)
    {
        Bake();
        if (_baked.Count == 0)
            return Vector3.Zero;
        if (_baked.Count == 1 || offset <= 0f)
            return _baked[0];
        float length = _bakedDistances[^1];
        if (offset >= length)
            return _baked[^1];
        int high = _bakedDistances.BinarySearch(offset);
        if (high >= 0)
            return _baked[high];
        high = ~high;
        int low = high - 1;
        float span = _bakedDistances[high] - _bakedDistances[low];
        float weight = span > 0f ? (offset - _bakedDistances[low]) / span : 0f;
        return _baked[low].Lerp(_baked[high], weight);
    }

    private void Bake()
    {
        if (_baked != null)
            return;
        _baked = new List<Vector3>();
        _bakedDistances = new List<float>();
        if (_points.Count == 0)
            return;
        Add(_points[0].Position);
        int segments = _closed ? _points.Count : _points.Count - 1;
        for (int i = 0; i < segments; i++)
        {
            var from = _points[i];
            var to = _points[(i + 1) % _points.Count];
            Vector3 p0 = from.Position, p1 = from.Position + from.Out, p2 = to.Position + to.In, p3 = to.Position;
            float roughLength = p0.DistanceTo(p1) + p1.DistanceTo(p2) + p2.DistanceTo(p3);
            int steps = Math.Clamp((int)MathF.Ceiling(roughLength / (_bakeInterval * 0.25f)), 1, 10000);
            for (int step = 1; step <= steps; step++)
                Add(Bezier(p0, p1, p2, p3, (float)step / steps));
        }
    }

    private void Add(Vector3 point)
    {
        float distance = _baked.Count == 0 ? 0f : _bakedDistances[^1] + _baked[^1].DistanceTo(point);
        _baked.Add(point);
        _bakedDistances.Add(distance);
    }

    private static Vector3 Bezier(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
    {
        float u = 1f - t;
        return p0 * (u * u * u) + p1 * (3f * u * u * t) + p2 * (3f * u * t * t) + p3 * (t * t * t);
    }
}

/// <summary>Colour stops by offset; starts as Godot's default black-to-white.</summary>
public partial class Gradient : Resource
{
    private readonly List<(float Offset, Color Color)> _points = new() { (0f, Colors.Black), (1f, Colors.White) };

    public void AddPoint(float offset, Color color)
    {
        int index = _points.FindLastIndex(p => p.Offset <= offset) + 1;
        _points.Insert(index, (offset, color));
    }

    /// <summary>Linear interpolation between the stops around <paramref name="offset"/>.</summary>
    public Color Sample(float offset)
    {
        if (_points.Count == 0)
            return new Color(0, 0, 0, 1);
        int high = _points.FindIndex(p => p.Offset > offset);
        if (high == 0)
            return _points[0].Color;
        if (high < 0)
            return _points[^1].Color;
        var low = _points[high - 1];
        var next = _points[high];
        float weight = (offset - low.Offset) / (next.Offset - low.Offset);
        return low.Color.Lerp(next.Color, weight);
    }
}
