namespace BirdGameData.Analytics;

/// <summary>
/// Marks a field or property of an analytics row as a column of its table.
/// </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class DatabaseColumnAttribute : Attribute
{
    public DatabaseColumnAttribute(string name, bool isPrimaryKey = false)
    {
        Name = name;
        IsPrimaryKey = isPrimaryKey;
    }

    public string Name { get; }
    public bool IsPrimaryKey { get; }
}
