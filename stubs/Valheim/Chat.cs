// Stand-in for the game's chat: the chat window's lines, and the texts shown in the world over
// the talkers.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static class Talker
{
    public enum Type
    {
        Whisper,
        Normal,
        Shout,
        Ping
    }
}

public class Chat : MonoBehaviour
{
    public class WorldTextInstance
    {
        public Talker.Type m_type;
        public string m_name;
        public string m_text;
        public Text m_textField;
        public float m_timer;
    }

    public static Chat instance;

    public float m_worldTextTTL = 5f;
    public readonly List<string> m_chatBuffer = new List<string>();
    public readonly List<WorldTextInstance> m_worldTexts = new List<WorldTextInstance>();

    private void Awake()
    {
        instance = this;
    }

    private void Update()
    {
        foreach (WorldTextInstance wt in m_worldTexts.ToArray())
        {
            wt.m_timer += Time.deltaTime;
            if (wt.m_timer > m_worldTextTTL)
            {
                m_worldTexts.Remove(wt);
                Destroy(wt.m_textField.gameObject);
            }
        }
    }

    /// The local player's typed line, as it reaches everybody.
    public void SendText(Talker.Type type, string text)
    {
        Player player = Player.m_localPlayer;
        OnNewChatMessage(player.gameObject, player.GetPlayerID(), player.transform.position, type, player.m_name, text);
    }

    public void OnNewChatMessage(GameObject go, long senderID, Vector3 pos, Talker.Type type, string user, string text)
    {
        AddString(user, text, type);
        AddInworldText(go, senderID, pos, type, user, text);
    }

    public void AddString(string user, string text, Talker.Type type)
    {
        // The type is ignored here, so every line reads as user: text, while the game colours the
        // line by its type.
        AddString(user + ": " + text);
    }

    public void AddString(string text)
    {
        m_chatBuffer.Add(text);
    }

    public void AddInworldText(GameObject go, long senderID, Vector3 position, Talker.Type type, string user, string text)
    {
        var wt = new WorldTextInstance { m_type = type, m_name = user, m_text = text, m_textField = new GameObject("WorldText").AddComponent<Text>() };
        m_worldTexts.Add(wt);
        UpdateWorldTextField(wt);
    }

    public void UpdateWorldTextField(WorldTextInstance wt)
    {
        wt.m_textField.text = wt.m_name + ": " + wt.m_text;
    }
}
