/*
 * Scales boss and creature strength by a difficulty number and maps creature levels onto three
 * visual tiers. Character.Awake and SetupMaxHealth both recompute the shared static
 * currentDifficulty from the local player's position or the forced count, raising it to at least
 * 2. RPC_Damage later reads that value to scale boss hits. On a mob's first Awake it gets a
 * weighted random level, rescaled health and speed, and a ZDO flag that stops the roll from
 * repeating; the level visuals, death colours and HUD stars then map that level to tier 1, 2 or 3.
 * Server-side damage handling enrages a boss at half health and can start its event once, until a
 * boss dies.
 */
using System;
using BepInEx.Logging;
using HarmonyLib;
using Telretia.TrialsOfOdin.Config;
using UnityEngine;
using Random = System.Random;

namespace Telretia.TrialsOfOdin.Patches;

[HarmonyPatch]
public static class DifficultyIncreases
{
	/// <summary>
	/// Shared by all characters: holds the last value computed in SetupMaxHealth or GetCharacter
	/// and is read by AdjustDamageScale; it stays 1 until one of those runs with a local player
	/// present.
	/// </summary>
	private static int currentDifficulty = 1;
	/// <summary>
	/// Hashed ZDO keys; keeping the flags on the networked object lets later checks see state that
	/// was set earlier for the same object.
	/// </summary>
	private static int bossEnraged = "bossEnraged".GetStableHashCode();
	/// <summary>
	/// Process-wide gate for boss adds: set when SetRandomEvent matches a boss and cleared by any
	/// boss death.
	/// </summary>
	private static bool eventSummoned = false;
	private static int buffedBool = "buffedBool".GetStableHashCode();
	private static readonly Random random = new Random();

	/// <summary>
	/// Always returns true, so the original RPC_Damage still runs with the modified hit.
	/// </summary>
	[HarmonyPrefix]
	[HarmonyPatch(typeof(Character), nameof(Character.RPC_Damage))]
	private static bool AdjustDamageScale(Character __instance, long sender, ref HitData hit)
	{
		if (Configurator.TrialsOfOdinConfig.IncreaseBaseDifficulty.Value)
		{
			Character characterAttacker = hit.GetAttacker();

			if (characterAttacker != null && characterAttacker.IsBoss())
			{
				// Example: factor 0.4 gives amp 0.2664, and with currentDifficulty 3 the scale is
				// 1 + 2 * 0.2664 = 1.5328.
				float difficultyAmp = Configurator.TrialsOfOdinConfig.BaseDifficultyIncreaseFactor.Value * 0.666f;

				double scale = 1 + ((currentDifficulty - 1) * difficultyAmp);

				// Log of Exp returns scale, so for the example the hit is modified by 1.5328.
				var modifier = (float)Math.Log(Math.Exp(scale));

				hit.ApplyModifier(modifier);
			}
		}

		return true;
	}

	[HarmonyPrefix]
	[HarmonyPatch(typeof(Character), nameof(Character.SetupMaxHealth))]
	public static bool SetupMaxHealth(Character __instance)
	{
		// Only non-player characters on a peer with a local player are rescaled; in every other
		// case the game's own SetupMaxHealth runs.
		if (Configurator.TrialsOfOdinConfig.IncreaseBaseDifficulty.Value && __instance != null && !__instance.IsPlayer() && Player.m_localPlayer != null)
		{
			currentDifficulty = Configurator.TrialsOfOdinConfig.ForceDifficulty.Value ? Configurator.TrialsOfOdinConfig.ForcedPlayerCount.Value : Game.instance.GetPlayerDifficulty(Player.m_localPlayer.transform.position);
			// Difficulty 1 or less is raised to 2, so the bonus also applies solo; with factor 0.4
			// this gives scale 1.4.
			currentDifficulty = currentDifficulty <= 1 ? 2 : currentDifficulty;
			float scale = 1f + (currentDifficulty - 1) * Configurator.TrialsOfOdinConfig.BaseDifficultyIncreaseFactor.Value;

			float health = __instance.m_health;

			health = ChangeHealth(__instance, health, scale);
			// Keeps the larger of the scaled value and m_health, so the result never falls below
			// base health; a level 1 mob at scale 1.4 would otherwise get 0.7 of base.
			health = health > __instance.m_health ? health : __instance.m_health;
			__instance.SetMaxHealth(health);
			// Returning false skips the original SetupMaxHealth, so only this value is set.
			return false;
		}

		return true;
	}

	/// <summary>
	/// When the enemy system is on, maps the raw level to tier 1, 2 or 3 before it picks a level
	/// setup.
	/// </summary>
	[HarmonyPrefix]
	[HarmonyPatch(typeof(LevelEffects), nameof(LevelEffects.SetupLevelVisualization))]
	public static bool FixLevelEffects(ref LevelEffects __instance, int level)
	{
		if (Configurator.TrialsOfOdinConfig.IncreaseMobDifficulty.Value)
		{
			// Difficulty Scale Overrides
			if (level < Configurator.TrialsOfOdinConfig.MedLevelStart.Value)
			{
				level = 1;
			}
			else if (level > (Configurator.TrialsOfOdinConfig.MedLevelStart.Value - 1) &&
			         level < Configurator.TrialsOfOdinConfig.HighLevelStart.Value)
			{
				level = 2;
			}
			else if (level > (Configurator.TrialsOfOdinConfig.HighLevelStart.Value - 1) &&
			         level <= Configurator.TrialsOfOdinConfig.HighestLevel.Value)
			{
				level = 3;
			}

			// Tier 1 keeps the unmodified look, so the original is skipped with no change made.
			if (level <= 1)

			{
				return false;
			}

			// Tier N reads m_levelSetups[N - 2], so tier 3 needs at least two setups; with fewer,
			// control falls through to return true and the original method runs.
			if (__instance.m_levelSetups.Count >= level - 1)

			{
				LevelEffects.LevelSetup levelSetup = __instance.m_levelSetups[level - 2];

				__instance.transform.localScale = new Vector3(levelSetup.m_scale, levelSetup.m_scale, levelSetup.m_scale);

				if (__instance.m_mainRender)
				{
					// The material is cached in the static LevelEffects.m_materials under the name
					// plus the tier, so every creature of that name and tier reuses the Material
					// the first one built.
					string materialName = __instance.m_character.m_name + level;

					if (LevelEffects.m_materials.TryGetValue(materialName, out var material))
					{
						var materials = __instance.m_mainRender.sharedMaterials;
						materials[0] = material;
						__instance.m_mainRender.sharedMaterials = materials;
					}
					else
					{
						var materials = __instance.m_mainRender.sharedMaterials;
						// Copying first keeps the shared source material unchanged when hue,
						// saturation and value are set.
						materials[0] = new Material(materials[0]);
						materials[0].SetFloat("_Hue", levelSetup.m_hue);
						materials[0].SetFloat("_Saturation", levelSetup.m_saturation);
						materials[0].SetFloat("_Value", levelSetup.m_value);
						__instance.m_mainRender.sharedMaterials = materials;
						LevelEffects.m_materials[materialName] = materials[0];
					}
				}

				if (__instance.m_baseEnableObject)
				{
					__instance.m_baseEnableObject.SetActive(false);
				}

				if (levelSetup.m_enableObject)
				{
					levelSetup.m_enableObject.SetActive(true);
				}

				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// The outputs are zeroed first, so tier 1 or a missing setup gives no colour change; while the
	/// enemy system is on, the original is always skipped.
	/// </summary>
	[HarmonyPrefix]
	[HarmonyPatch(typeof(LevelEffects), nameof(LevelEffects.GetColorChanges))]
	public static bool FixDeathLevelEffects(ref LevelEffects __instance, out float hue, out float saturation,
		out float value)
	{
		hue = 0f;
		saturation = 0f;
		value = 0f;
		if (Configurator.TrialsOfOdinConfig.IncreaseMobDifficulty.Value)
		{
			int level = __instance.m_character.GetLevel();

			// Difficulty Scale Overrides
			if (level < Configurator.TrialsOfOdinConfig.MedLevelStart.Value)
			{
				level = 1;
			}
			else if (level > (Configurator.TrialsOfOdinConfig.MedLevelStart.Value - 1) &&
			         level < Configurator.TrialsOfOdinConfig.HighLevelStart.Value)
			{
				level = 2;
			}
			else if (level > (Configurator.TrialsOfOdinConfig.HighLevelStart.Value - 1) &&
			         level <= Configurator.TrialsOfOdinConfig.HighestLevel.Value)
			{
				level = 3;
			}

			if (level > 1 && __instance.m_levelSetups.Count >= level - 1)
			{
				LevelEffects.LevelSetup levelSetup = __instance.m_levelSetups[level - 2];
				hue = levelSetup.m_hue;
				saturation = levelSetup.m_saturation;
				value = levelSetup.m_value;
			}

			return false;
		}

		return true;
	}

	/// <summary>
	/// Runs after every Character.Awake; speeds are multiplied in place on each run, for bosses and
	/// for mobs whether or not they are already buffed.
	/// </summary>
	[HarmonyPostfix]
	[HarmonyPatch(typeof(Character), nameof(Character.Awake))]
	private static void GetCharacter(Character __instance)
	{
		if (__instance != null)
		{
			if (Player.m_localPlayer != null)
			{
				if (__instance != null && !__instance.IsPlayer())
				{
					currentDifficulty = Configurator.TrialsOfOdinConfig.ForceDifficulty.Value ? Configurator.TrialsOfOdinConfig.ForcedPlayerCount.Value : Game.instance.GetPlayerDifficulty(Player.m_localPlayer.transform.position);
					currentDifficulty = currentDifficulty <= 1 ? 2 : currentDifficulty;
					float scale = 1f + (currentDifficulty - 1f) * Configurator.TrialsOfOdinConfig.BaseDifficultyIncreaseFactor.Value;

					if (__instance.IsBoss())
					{
						if (Configurator.TrialsOfOdinConfig.IncreaseSpeedWithDifficulty.Value)
						{
							__instance.m_speed *= scale;
							__instance.m_runSpeed *= scale;
							__instance.m_turnSpeed *= scale;
							__instance.m_runTurnSpeed *= scale;
							__instance.m_flySlowSpeed *= scale;
							__instance.m_flyFastSpeed *= scale;
							__instance.m_flyTurnSpeed *= scale;

							// Bonemass's ground speeds end at 0.45 of the scaled value, e.g. scale
							// 1.4 gives 0.63 of base; its fly speeds keep the full scale.
							if (__instance.m_name == Bosses.Bonemass && currentDifficulty > 1)
							{
								__instance.m_speed *= 0.45f;
								__instance.m_runSpeed *= 0.45f;
								__instance.m_turnSpeed *= 0.45f;
								__instance.m_runTurnSpeed *= 0.45f;
							}
						}

						TrialsOfOdinPlugin.Log($"Boss Name: {__instance.m_name}", LogLevel.Info);
						TrialsOfOdinPlugin.Log($"Boss Health: {__instance.GetMaxHealth()}", LogLevel.Info);
						TrialsOfOdinPlugin.Log($"Boss Speed: {__instance.m_speed}", LogLevel.Info);
						TrialsOfOdinPlugin.Log($"Boss Run Speed: {__instance.m_runSpeed}", LogLevel.Info);
					}
					else
					{
						if (Configurator.TrialsOfOdinConfig.IncreaseMobDifficulty.Value)
						{
							// Increase Mob Level
							if (!__instance.m_nview.GetZDO().GetBool(buffedBool))
							{
								int highlevelPercentage = Configurator.TrialsOfOdinConfig.HighLevelChance.Value;
								int mediumlevelPercentage = Configurator.TrialsOfOdinConfig.MedLevelChance.Value;
								int lowlevelPercentage = Configurator.TrialsOfOdinConfig.LowLevelChance.Value;
								// Weighted roll: with defaults 1 + 4 + 95 = 100, a draw of 1 gives
								// high (8-10), 2-5 gives medium (5-7) and 6-100 gives low (1-4);
								// if no branch matches, level stays 0.
								int percentageTotal = highlevelPercentage + mediumlevelPercentage + lowlevelPercentage;
								int addResult = random.Next(1, percentageTotal + 1);
								int level = 0;

								if ((addResult = addResult - highlevelPercentage) <= 0)
								{
									level = random.Next(Configurator.TrialsOfOdinConfig.HighLevelStart.Value,
										Configurator.TrialsOfOdinConfig.HighestLevel.Value + 1);
								}
								else if ((addResult = addResult - mediumlevelPercentage) <= 0)
								{
									level = random.Next(Configurator.TrialsOfOdinConfig.MedLevelStart.Value,
										Configurator.TrialsOfOdinConfig.HighLevelStart.Value);
								}
								else if ((addResult = addResult - lowlevelPercentage) <= 0)
								{
									level = random.Next(Configurator.TrialsOfOdinConfig.LowLevelStart.Value,
										Configurator.TrialsOfOdinConfig.MedLevelStart.Value);
								}

								TrialsOfOdinPlugin.Log($"Mob {__instance.GetZDOID().id} hasn't been buffed.",
									LogLevel.Info);
								__instance.SetLevel(level);
								// Called after SetLevel so that the patched health formula sees
								// the new level.
								__instance.SetupMaxHealth();

								if (Configurator.TrialsOfOdinConfig.IncreaseSpeedWithDifficulty.Value)
								{
									__instance.m_speed *= scale;
									__instance.m_runSpeed *= scale;
									__instance.m_turnSpeed *= scale;
									__instance.m_runTurnSpeed *= scale;
									__instance.m_flySlowSpeed *= scale;
									__instance.m_flyFastSpeed *= scale;
									__instance.m_flyTurnSpeed *= scale;
								}

								__instance.m_nview.GetZDO().Set(buffedBool, true);
								// Hearing range is capped at 30; smaller ranges are left as they
								// are.
								if (__instance.m_baseAI.m_hearRange >= 30f)
								{
									__instance.m_baseAI.m_hearRange = 30f;
								}

								// Forcing the ZDO out to every peer sends the new level and buffed
								// flag at once.
								__instance.m_nview.m_zdo.m_zdoMan.ForceSendZDO(ZNetView.Everybody, __instance.GetZDOID());
								TrialsOfOdinPlugin.Log(
									$"Mob: {__instance.m_name} {__instance.GetZDOID().id} has been buffed.",
									LogLevel.Info);
							}
							else
							{
								TrialsOfOdinPlugin.Log(
									$"Mob: {__instance.m_name} {__instance.GetZDOID().id} has already been buffed.",
									LogLevel.Info);

								if (Configurator.TrialsOfOdinConfig.IncreaseSpeedWithDifficulty.Value)
								{
									__instance.m_speed *= scale;
									__instance.m_runSpeed *= scale;
									__instance.m_turnSpeed *= scale;
									__instance.m_runTurnSpeed *= scale;
									__instance.m_flySlowSpeed *= scale;
									__instance.m_flyFastSpeed *= scale;
									__instance.m_flyTurnSpeed *= scale;
								}

								if (__instance.m_baseAI.m_hearRange >= 30f)
								{
									__instance.m_baseAI.m_hearRange = 30f;
								}
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Runs after each damage application, and only for bosses on the server.
	/// </summary>
	[HarmonyPostfix]
	[HarmonyPatch(typeof(Character), nameof(Character.ApplyDamage))]
	public static void RageMode_Adds(Character __instance, HitData hit, bool showDamageText, bool triggerEffects,
		HitData.DamageModifier mod = HitData.DamageModifier.Normal)
	{
		if (__instance != null && hit != null && __instance.IsBoss() && !__instance.IsPlayer() && ZNet.instance.IsServer())
		{
			if (Configurator.TrialsOfOdinConfig.EnableRageMode.Value)
			{
				var monsterAI = __instance.GetComponent<MonsterAI>();
				// Enrage fires once per boss ZDO: at or below half of max health the minimum
				// attack interval is halved, and the flag is stored and pushed to all peers.
				if (__instance.GetHealth() <= __instance.GetMaxHealth() / 2 &&
				    !__instance.m_nview.GetZDO().GetBool(bossEnraged))
				{
					monsterAI.m_minAttackInterval /= 2f;
					__instance.m_nview.GetZDO().Set(bossEnraged, true);
					__instance.m_nview.m_zdo.m_zdoMan.ForceSendZDO(ZNetView.Everybody, __instance.GetZDOID());
					TrialsOfOdinPlugin.Log("Boss Enraged", LogLevel.Info);
				}
			}

			// The health check keeps a killing blow from starting an event, and eventSummoned
			// limits this process to one started event until a boss dies.
			if (Configurator.TrialsOfOdinConfig.EnableBossAdds.Value && !eventSummoned && __instance.GetHealth() > 0f)
			{
				SetRandomEvent(__instance.m_name, __instance.transform.position);
			}
		}
	}

	/// <summary>
	/// Clears the adds gate on any boss death so the next fight can summon again.
	/// </summary>
	[HarmonyPostfix]
	[HarmonyPatch(typeof(Character), nameof(Character.OnDeath))]
	public static void C_OnDeath(ref Character __instance)
	{
		if (__instance.IsBoss())
		{
			eventSummoned = false;
		}
	}

	/// <summary>
	/// Shows the second star from MedLevelStart and the third from HighLevelStart, based on the raw
	/// level; with defaults a level 6 mob shows only the second star.
	/// </summary>
	[HarmonyPostfix]
	[HarmonyPatch(typeof(EnemyHud), nameof(EnemyHud.UpdateHuds))]
	public static void Post_Huds(ref EnemyHud __instance, ref Player player, ref float dt)
	{
		foreach (var item in __instance.m_huds)
		{
			EnemyHud.HudData value = item.Value;
			int level = value.m_character.GetLevel();
			if (value.m_level2)
			{
				value.m_level2.gameObject.SetActive(level > (Configurator.TrialsOfOdinConfig.MedLevelStart.Value - 1));
			}

			if (value.m_level3)
			{
				value.m_level3.gameObject.SetActive(level > (Configurator.TrialsOfOdinConfig.HighLevelStart.Value - 1));
			}
		}
	}

	/// <summary>
	/// Bosses get health * scale, and other characters get health * scale * level / 2, e.g. 100 *
	/// 1.4 * 3 / 2 = 210. Bonemass's scale is first cut to 0.65 of itself, so 1.4 becomes 0.91,
	/// which the caller then raises back to base health.
	/// </summary>
	private static float ChangeHealth(Character instance, float health, float scale)
	{
		if (instance.m_name == Bosses.Bonemass)
		{
			scale *= 0.65f;
		}

		if (!instance.IsBoss())
		{
			return health * scale * instance.GetLevel() / 2f;
		}

		return health * scale;
	}

	/// <summary>
	/// Maps a boss m_name to its army event and starts it at the boss position; a name with no case
	/// does nothing and leaves eventSummoned unset.
	/// </summary>
	private static void SetRandomEvent(string ev, Vector3 pos)
	{
		switch (ev)
		{
			case Bosses.Eikthyr:
				RandEventSystem.instance.SetRandomEventByName(EventNames.Eikthyr, pos);
				eventSummoned = true;
				break;
			case Bosses.Elder:
				RandEventSystem.instance.SetRandomEventByName(EventNames.Elder, pos);
				eventSummoned = true;
				break;
			case Bosses.Bonemass:
				RandEventSystem.instance.SetRandomEventByName(EventNames.Bonemass, pos);
				eventSummoned = true;
				break;
			case Bosses.Moder:
				RandEventSystem.instance.SetRandomEventByName(EventNames.Moder, pos);
				eventSummoned = true;
				break;
			case Bosses.Yagluth:
				RandEventSystem.instance.SetRandomEventByName(EventNames.Yagluth, pos);
				eventSummoned = true;
				break;
		}
	}
}
