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
        Chainloader.Start(AppContext.BaseDirectory);
        GameWorld.Start();
        StartLog = Log.ToString();
    }
}
