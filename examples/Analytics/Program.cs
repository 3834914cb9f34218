// The analytics program's part (the studio's, not part of the project) and no more. It reads the telemetry rows as
// the telemetry server hands them back (here from the game's SentTelemetry file in its user folder, one row a line),
// loads the configs as the game does, builds the analytics tables from the rows and prints each table: its
// [DatabaseColumn] columns, then its rows.
//   dotnet run --project examples/Analytics -- PATH/TO/SentTelemetry
using System.Globalization;
using System.Reflection;
using BirdGame.Core;
using BirdGameData.Analytics;
using Newtonsoft.Json;
using WelteVikCore.Telemetry;

if (args.Length != 1)
{
    Console.WriteLine("usage: dotnet run --project examples/Analytics -- PATH/TO/SentTelemetry");
    return 1;
}

GameConstants.PopulateConfigServer(false);
var rows = File.ReadLines(args[0])
    .Where(line => line.Trim() != "")
    .Select(line => JsonConvert.DeserializeObject<TelemetryRowDownload>(line)!)
    .ToList();
foreach (var (name, table) in new GameAnalytics(rows).GetTableNamesAndValues())
{
    // The class of the table's rows: the T of the IEnumerable<T> that the table is.
    var rowType = table.GetType().GetInterfaces()
        .First(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>)).GetGenericArguments()[0];
    var columns = Columns(rowType);
    Console.WriteLine($"== {name}");
    Console.WriteLine(string.Join(" | ", columns.Select(c => c.Column.Name)));
    foreach (var row in table)
    {
        Console.WriteLine(string.Join(" | ", columns.Select(c => Text(c.Member switch
        {
            FieldInfo field => field.GetValue(row),
            PropertyInfo property => property.GetValue(row),
            _ => null,
        }))));
    }
}

return 0;

// A row's columns are its [DatabaseColumn] members, private ones on base classes included, base classes' first.
static List<(DatabaseColumnAttribute Column, MemberInfo Member)> Columns(Type? type)
{
    var columns = new List<(DatabaseColumnAttribute, MemberInfo)>();
    for (; type != null; type = type.BaseType)
    {
        columns.InsertRange(0, type
            .GetMembers(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
            .Where(m => m.GetCustomAttribute<DatabaseColumnAttribute>() != null)
            .Select(m => (m.GetCustomAttribute<DatabaseColumnAttribute>()!, m)));
    }

    return columns;
}

static string Text(object? value) => Convert.ToString(value, CultureInfo.InvariantCulture) ?? "null";
