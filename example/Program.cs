// The host's part: a game with the plugins installed. Configs land in BepInEx/config/ under the
// current directory; the log goes to standard output.
using System;
using System.IO;
using BepInEx;
using BepInEx.Bootstrap;
using UnityEngine;

Paths.GameRootPath = Directory.GetCurrentDirectory();
Chainloader.Start(AppContext.BaseDirectory);
GameWorld.Start();
Frames.Run();
