namespace BirdGame.Tests;

/// <summary>
/// Points user:// at a fresh folder before anything reads it; every test of this assembly shares it.
/// </summary>
public static class UserDirectory
{
    public static readonly string Path = CreateOnce();

    private static string CreateOnce()
    {
        var path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "birdgame-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(path);
        Environment.SetEnvironmentVariable("BIRDGAME_USER_DIR", path);
        return path;
    }
}
