using System;
using System.IO;
using BepInEx;
using BepInEx.Bootstrap;

/// The plugin under test loaded once by the loader, in a game started as the example starts it,
/// with the log kept.
public sealed class GameFixture
{
    public readonly StringWriter Log = new StringWriter();
    public readonly string StartLog;

    public GameFixture()
    {
        Console.SetOut(Log);
        Paths.GameRootPath = Directory.CreateTempSubdirectory().FullName;
        // The test project's own .cfg files are the configs the game starts with.
        foreach (string cfg in Directory.GetFiles(AppContext.BaseDirectory, "*.cfg"))
        {
            File.Copy(cfg, Path.Combine(Directory.CreateDirectory(Paths.ConfigPath).FullName, Path.GetFileName(cfg)));
        }
        Chainloader.Start(AppContext.BaseDirectory);
        GameWorld.Start();
        StartLog = Log.ToString();
    }
}
