// The host's part: a game with the plugins installed. Configs land in BepInEx/config/ under the
// current directory; the log goes to standard output. Each line of standard input is sent as the
// local player's chat message; after its frame the new chat lines and the in-world texts print.
using System;
using System.IO;
using BepInEx;
using BepInEx.Bootstrap;
using UnityEngine;

Paths.GameRootPath = Directory.GetCurrentDirectory();
Chainloader.Start(AppContext.BaseDirectory);
GameWorld.Start();
Frames.Run();
int shown = 0;
ShowChat();
string line;
while ((line = Console.ReadLine()) != null)
{
    Chat.instance.SendText(Talker.Type.Normal, line);
    Frames.Run();
    ShowChat();
}

void ShowChat()
{
    for (; shown < Chat.instance.m_chatBuffer.Count; shown++)
    {
        Console.WriteLine("[chat] " + Chat.instance.m_chatBuffer[shown]);
    }
    foreach (Chat.WorldTextInstance wt in Chat.instance.m_worldTexts.FindAll(w => w.m_textField.enabled))
    {
        Console.WriteLine("[world #" + ColorUtility.ToHtmlStringRGBA(wt.m_textField.color) + "] " + wt.m_textField.text);
    }
}
