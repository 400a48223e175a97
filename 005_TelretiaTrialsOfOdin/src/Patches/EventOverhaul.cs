/*
 * Turns boss-defeat global keys into per-player keys. When a character with a defeat key dies on a
 * non-server peer, each player within 200 units gets the key plus the "_PID" marker plus their
 * player ID, and the plain key is removed. When a player spawns with FixEventSystem on, every
 * global key without the marker is removed and the rest are sent to every peer.
 */
using System.Collections.Generic;
using BepInEx.Logging;
using HarmonyLib;
using Telretia.TrialsOfOdin.Config;
using UnityEngine;

namespace Telretia.TrialsOfOdin.Patches;

[HarmonyPatch]
public static class EventOverhaul
{
	/// <summary>
	/// Separates the defeat key from the player ID; the spawn handler keeps only keys that contain
	/// it.
	/// </summary>
	public static string intrafix = "_PID";

	public static int playercount = 0;

	private static int keyList = "keyList".GetStableHashCode();

	[HarmonyPostfix]
	[HarmonyPatch(typeof(Character), nameof(Character.OnDeath))]
	public static void C_OnDeath(ref Character __instance)
	{
		// Only peers that are not the server run this handler.
		if (!ZNet.instance.IsServer())
		{
			if (__instance.IsBoss())
			{
				var Keys = ZoneSystem.instance.GetGlobalKeys();
				Keys.Sort();
				foreach (var key in Keys)
				{
					TrialsOfOdinPlugin.Log($"Key: {key}", LogLevel.Info);
				}

				TrialsOfOdinPlugin.Log($"Boss Key: {__instance.m_defeatSetGlobalKey}", LogLevel.Info);
			}

			if (!string.IsNullOrEmpty(__instance.m_defeatSetGlobalKey) && !__instance.IsPlayer())
			{
				List<string> keyBuffer = new List<string>();
				List<Player> playerBuffer = new List<Player>();
				Player.GetPlayersInRange(__instance.transform.position, 200f, playerBuffer);

				foreach (Player player in playerBuffer)
				{
					// With defeat key K and player ID 42 this builds "K_PID42".
					var key = $"{__instance.m_defeatSetGlobalKey}{intrafix}{player.GetPlayerID()}";
					keyBuffer.Add(key);
					
					TrialsOfOdinPlugin.Log($"Key Created: {key}", LogLevel.Info);
				}

				// The plain key is dropped before the suffixed keys are set.
				if (ZoneSystem.instance.GetGlobalKey(__instance.m_defeatSetGlobalKey))
				{
					ZoneSystem.instance.m_globalKeys.Remove(__instance.m_defeatSetGlobalKey);
				}

				keyBuffer.ForEach(key => ZoneSystem.instance.SetGlobalKey(key));
			}
		}
	}

	[HarmonyPostfix]
	[HarmonyPatch(typeof(Game), nameof(Game.SpawnPlayer))]
	public static void Game_SpawnPlayer(ref Game __instance)
	{
		if (Configurator.TrialsOfOdinConfig.FixEventSystem.Value)
		{
			if (ZoneSystem.instance != null && RandEventSystem.instance != null)
			{
				TrialsOfOdinPlugin.Log($"Post Game-Start Keys", LogLevel.Info);
				var Keys = ZoneSystem.instance.GetGlobalKeys();

				if (Keys.Count > 0)
				{
					foreach (var key in Keys)
					{
						if (!key.Contains(intrafix))
						{
							ZoneSystem.instance.m_globalKeys.Remove(key);
							TrialsOfOdinPlugin.Log($"Key Removed: {key}", LogLevel.Info);
						}

						TrialsOfOdinPlugin.Log($"Valid Key: {key}", LogLevel.Info);
					}
				}

				// Broadcasting after the removal sends every peer the filtered key set.
				ZoneSystem.instance.SendGlobalKeys(ZRoutedRpc.Everybody);
			}
		}
	}
}
