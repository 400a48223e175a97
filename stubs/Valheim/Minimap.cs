// Stand-in for the game's map: its pins, and the pin of the running event.
using System.Collections.Generic;
using UnityEngine;

public class Minimap : MonoBehaviour
{
    public enum PinType
    {
        RandomEvent
    }

    public class PinData
    {
        public string m_name;
        public PinType m_type;
        public Vector3 m_pos;
    }

    public static Minimap instance;

    public readonly List<PinData> m_pins = new List<PinData>();
    private PinData m_randEventPin;

    private void Awake()
    {
        instance = this;
    }

    private void Update()
    {
        UpdateEventPin();
    }

    /// Renews the pin at the running event's place.
    public void UpdateEventPin()
    {
        if (m_randEventPin != null)
        {
            RemovePin(m_randEventPin);
            m_randEventPin = null;
        }
        RandomEvent ev = RandEventSystem.instance.GetCurrentRandomEvent();
        if (ev != null)
        {
            m_randEventPin = AddPin(ev.m_pos, PinType.RandomEvent, ev.m_name, false, false);
        }
    }

    public PinData AddPin(Vector3 pos, PinType type, string name, bool save, bool isChecked)
    {
        // The save and isChecked arguments are dropped here, while the game's pins keep both.
        var pin = new PinData { m_name = name, m_type = type, m_pos = pos };
        m_pins.Add(pin);
        return pin;
    }

    public void RemovePin(PinData pin)
    {
        m_pins.Remove(pin);
    }
}
