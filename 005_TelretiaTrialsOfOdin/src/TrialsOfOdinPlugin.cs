/*
 * BepInEx entry point that loads the settings, checks the running game version and applies every
 * Harmony patch in this assembly. Awake creates OdinConfig.cfg, calls Configurator.Init and only
 * then reads IgnoreVersionCheck, so those steps must stay in that order. If the check is on and
 * the version is not listed, Awake returns before PatchAll and the game runs unpatched.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using System.IO;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using Telretia.TrialsOfOdin.Config;

namespace Telretia.TrialsOfOdin;
[BepInPlugin(GUID, MODNAME, VERSION)]
[BepInProcess("valheim.exe")]
[BepInProcess("valheim_server.exe")]
public class TrialsOfOdinPlugin : BaseUnityPlugin
{
	public const string MODNAME = "TrialsofOdin";
	public const string AUTHOR = "Telretia";
	public const string GUID = "com.Telretia.TrialsofOdin";
	public const string VERSION = "1.4.2";
	public readonly string modFolder;
	internal readonly Harmony harmony;
	internal readonly Assembly assembly;
	/// <summary>
	/// Created in Awake; Configurator.Init binds into it, so it is null before then.
	/// </summary>
	internal static ConfigFile TrialsOfOdinConfig;

	internal static ManualLogSource log;

	public TrialsOfOdinPlugin()
	{
		log = Logger;
		harmony = new Harmony(GUID);
		assembly = Assembly.GetExecutingAssembly();
		modFolder = Path.GetDirectoryName(assembly.Location);
	}

	public void Awake()
	{
		TrialsOfOdinConfig = new ConfigFile(Path.Combine(Paths.ConfigPath, "OdinConfig.cfg"), true) { SaveOnConfigSet = true };
		Configurator.Init();
		
		if (!Configurator.TrialsOfOdinConfig.IgnoreVersionCheck.Value)
		{
			var gameVersion = $"{Version.m_major}.{Version.m_minor}.{Version.m_patch}";
			// Text from the last "@" onward is cut off: the reversed string is cut after its first
			// "@" and reversed back, e.g. "0.147.3@abc" becomes "0.147.3".
			if (gameVersion.Contains("@"))
			{
				var gameVersionReverse = new string(gameVersion.Reverse().ToArray());
				gameVersionReverse = gameVersionReverse.Substring(gameVersionReverse.IndexOf("@") + 1);
				gameVersion = new string(gameVersionReverse.Reverse().ToArray());
			}
			Log($"Game Version: {gameVersion}", LogLevel.Debug);
			string[] validVersions = new string[] { "0.146.11", "0.147.3", "0.148.6", "0.148.7" };
			if (System.Array.IndexOf(validVersions, gameVersion) == -1)
			{
				Log($"Mod MOD_NAME disabled, incompatible game version {gameVersion}", LogLevel.Error);
				return;
			}
		}

		log.Log(LogLevel.Message, "Trials of Odin started:");

		harmony.PatchAll(assembly);
		
	}

	public static void Log(object data, LogLevel level)
	{
		log.Log(level, data);
	}
}
