/*
 * Adds role-play chat commands to the game's chat by patching its Chat class with Harmony.
 * OnNewChatMessage runs first on an incoming message: it strips a command prefix, reformats the
 * text and swaps the message type for one of four custom Talker.Type values. The later patches
 * recognise those values. AddString and UpdateWorldTextField colour /me and /do output magenta and
 * /b or /ooc output grey, AddInworldText suppresses in-world text for out-of-character messages,
 * and a Chat.Awake postfix prints the command list.
 */
using System;
using BepInEx;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;



namespace DortaTor
{
    [BepInPlugin("prinorio.GarvoRa", "Prinorio's Role Play Chat Mod", "1.0.0")]
    [BepInProcess("valheim.exe")]
    public class DortaTor : BaseUnityPlugin
    {
        /// <summary>
        /// PatchAll in Awake registers every nested [HarmonyPatch] class in this assembly under
        /// this id.
        /// </summary>
        private readonly Harmony harmony = new Harmony("prinorio.GarvoRa");
        private static readonly Color COLOR_RP = Color.magenta;
        private static readonly Color COLOR_OOC = Color.grey;
        /// <summary>
        /// Casting integers gives types outside the game's named values, so the patches below can
        /// tell these messages apart; the four values must stay distinct.
        /// </summary>
        private static readonly Talker.Type COMMAND_ME_TYPE = (Talker.Type)1997;
        private static readonly Talker.Type COMMAND_DO_TYPE = (Talker.Type)1998;
        private static readonly Talker.Type COMMAND_OOC_TYPE = (Talker.Type)1999;
        private static readonly Talker.Type COMMAND_DSC_TYPE = (Talker.Type)2000;



        private void Awake()
        {
            this.harmony.PatchAll();
        }

        [HarmonyPatch(typeof(Chat), "OnNewChatMessage")]
        private class OnNewChatMessage_Patch
        {
            /// <summary>
            /// The parameters are ref, so the original method sees the rewritten text and type.
            /// Only all-lowercase or all-uppercase prefixes match; any other message passes through
            /// unchanged.
            /// </summary>
            private static void Prefix(ref string user, ref string text, ref Talker.Type type)
            {
                if (text.StartsWith("/me ") || text.StartsWith("/ME "))
                {
                    // Drops the four characters of "/me ". For example, "/me Waves" from user Bob
                    // becomes "Bob waves".
                    text = text.Substring(4);
                    if( text.Length > 0 && Char.IsUpper(text[0]) )
                        text = Char.ToLower(text[0]) + text.Substring(1);
                    text = user + " " + text;
                    type = DortaTor.COMMAND_ME_TYPE;
                }
                else if (text.StartsWith("/do ") || text.StartsWith("/DO "))
                {
                    // For example, "/do the door opens" from Bob becomes "**The door opens
                    // (Bob)**".
                    text = text.Substring(4);
                    if (text.Length > 0 && Char.IsLower(text[0]))
                        text = Char.ToUpper(text[0]) + text.Substring(1);
                    text = "**" + text + " (" + user + ")**";
                    type = DortaTor.COMMAND_DO_TYPE;
                }
                else if (text.StartsWith("/b ") || text.StartsWith("/B "))
                {
                    // "/b " is three characters and "/ooc " is five, hence the different offsets;
                    // both produce the same OOC type.
                    text = text.Substring(3);
                    text = "[OOC] " + user + ": " + text;
                    type = DortaTor.COMMAND_OOC_TYPE;
                }
                else if (text.StartsWith("/ooc ") || text.StartsWith("/OOC "))
                {
                    text = text.Substring(5);
                    text = "[OOC] " + user + ": " + text;
                    type = DortaTor.COMMAND_OOC_TYPE;
                }
                else if (text.StartsWith("/dsc ") || text.StartsWith("/DSC "))
                {
                    text = text.Substring(5);
                    // Only the prefix is removed; the user name is not added.
                    type = DortaTor.COMMAND_DSC_TYPE;
                }
            }
        }

        [HarmonyPatch(typeof(Chat), "AddString", new Type[] { typeof(string), typeof(string), typeof(Talker.Type) })]
        private class AddString_Patch
        {
            // Returning false skips the original three-argument AddString and calls the
            // one-argument overload instead, with the text wrapped in a rich-text colour tag
            // (magenta gives "FF00FFFF"). DSC and ordinary types return true and reach the
            // original.
            private static bool Prefix(ref string text, ref Talker.Type type, ref Chat __instance)
            {
                if (type == DortaTor.COMMAND_ME_TYPE || type == DortaTor.COMMAND_DO_TYPE)
                {
                    __instance.AddString("<color=#" + ColorUtility.ToHtmlStringRGBA(DortaTor.COLOR_RP) + ">" + text + "</color>");
                    return false;
                }
                else if (type == DortaTor.COMMAND_OOC_TYPE)
                {
                    __instance.AddString("<color=#" + ColorUtility.ToHtmlStringRGBA(DortaTor.COLOR_OOC) + ">" + text + "</color>");
                    return false;
                }
                return true;
            }
        }

        [HarmonyPatch(typeof(Chat), "UpdateWorldTextField")]
        private class UpdateWorldTextField_Patch
        {
            private static bool Prefix(ref Chat.WorldTextInstance wt)
            {
                // For the custom types, returning false replaces the original update of this world
                // text entirely.
                if (wt.m_type == DortaTor.COMMAND_ME_TYPE || wt.m_type == DortaTor.COMMAND_DO_TYPE)
                {
                    wt.m_textField.color = DortaTor.COLOR_RP;
                    wt.m_textField.text = wt.m_text;
                    return false;
                }
                else if (wt.m_type == DortaTor.COMMAND_OOC_TYPE)
                {
                    // Hides the text of an OOC bubble that still reaches this method.
                    wt.m_textField.enabled = false;
                    wt.m_textField.text = string.Empty;
                    return false;
                }
                else if (wt.m_type == DortaTor.COMMAND_DSC_TYPE)
                {
                    // Relabels the bubble as "Description" and shows its text unchanged.
                    wt.m_name = "Description";
                    wt.m_textField.text = wt.m_text;
                    wt.m_timer = -1000f;
                    return false;
                }
                return true;
            }
        }


        [HarmonyPatch(typeof(Chat), "AddInworldText")]
        private class AddInworldText_Patch
        {
            private static bool Prefix(ref Talker.Type type, ref Vector3 position)
            { 
                Debug.Log(position);
                // Returning false cancels the in-world text, so OOC chat appears only in the chat
                // window.
                if (type == DortaTor.COMMAND_OOC_TYPE)
                {
                    return false;
                }
                return true;
            }
        }


        [HarmonyPatch(typeof(Chat), "Awake")]
        private class Awake_Patch
        {
            /// <summary>
            /// Runs after the original Awake, so these help lines go into an initialised chat; the
            /// empty string adds a blank line.
            /// </summary>
            private static void Postfix(ref Chat __instance)
            {
                __instance.AddString("Prinorio's Role Play Chat Commands:");
                __instance.AddString("RP: /me /do");
                __instance.AddString("OOC: /b /ooc");
                __instance.AddString("");
            }
        }

    }
}
