// Stand-in for the game's random events (raids): the events and their spawns, the system that
// starts one now and then where a player is, and the spawner of its mobs.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Heightmap : MonoBehaviour
{
    [Flags]
    public enum Biome
    {
        None = 0,
        Meadows = 1
    }
}

public class RandomEvent
{
    public string m_name = "";
    public string m_startMessage = "";
    public string m_endMessage = "";
    public string m_forceEnvironment = "";
    public float m_duration = 60f;
    public Heightmap.Biome m_biome = Heightmap.Biome.Meadows;
    public List<string> m_requiredGlobalKeys = new List<string>();
    public List<string> m_notRequiredGlobalKeys = new List<string>();
    public List<SpawnSystem.SpawnData> m_spawn = new List<SpawnSystem.SpawnData>();
    public float m_time;
    public Vector3 m_pos;

    public RandomEvent Clone()
    {
        var copy = (RandomEvent)MemberwiseClone();
        copy.m_requiredGlobalKeys = new List<string>(m_requiredGlobalKeys);
        copy.m_notRequiredGlobalKeys = new List<string>(m_notRequiredGlobalKeys);
        copy.m_spawn = m_spawn.ConvertAll(s => s.Clone());
        return copy;
    }

    public float GetTime() => m_time;

    /// Whether the event may run in the biome where it would start.
    public bool InEventBiome(Heightmap.Biome biome) => (m_biome & biome) != 0;
}

public class RandEventSystem : MonoBehaviour
{
    public static RandEventSystem instance;

    public readonly List<RandomEvent> m_events = new List<RandomEvent>();
    public float m_eventIntervalMin = 1f;
    public float m_eventChance = 25f;
    public float m_eventTimer;
    public RandomEvent m_randomEvent;

    private void Awake()
    {
        instance = this;
    }

    /// Runs once the world has woken; the event list is complete by then.
    public void Start()
    {
    }

    /// On the server: every interval rolls the chance to start an event, ages the running one,
    /// and sends it to everybody (this process is everybody).
    private void Update()
    {
        if (!ZNet.instance.IsServer())
        {
            return;
        }
        m_eventTimer += Time.deltaTime;
        if (m_eventTimer > m_eventIntervalMin * 60f)
        {
            m_eventTimer = 0f;
            if (UnityEngine.Random.Range(0f, 100f) <= m_eventChance)
            {
                StartRandomEvent();
            }
        }
        if (m_randomEvent != null && (m_randomEvent.m_time += Time.deltaTime) > m_randomEvent.m_duration)
        {
            m_randomEvent = null;
        }
        RPC_SetEvent(0L, m_randomEvent?.m_name ?? "", m_randomEvent?.m_time ?? 0f, m_randomEvent?.m_pos ?? new Vector3());
    }

    public void StartRandomEvent()
    {
        List<KeyValuePair<RandomEvent, Vector3>> possible = GetPossibleRandomEvents();
        if (possible.Count > 0)
        {
            KeyValuePair<RandomEvent, Vector3> chosen = possible[UnityEngine.Random.Range(0, possible.Count)];
            SetRandomEvent(chosen.Key.Clone(), chosen.Value);
        }
    }

    /// The events whose keys hold, at each player's place; the stand-in's world is one meadow.
    public List<KeyValuePair<RandomEvent, Vector3>> GetPossibleRandomEvents()
    {
        var possible = new List<KeyValuePair<RandomEvent, Vector3>>();
        foreach (RandomEvent ev in m_events.Where(e => e.m_requiredGlobalKeys.All(ZoneSystem.instance.GetGlobalKey) && !e.m_notRequiredGlobalKeys.Any(ZoneSystem.instance.GetGlobalKey)))
        {
            if (ev.InEventBiome(Heightmap.Biome.Meadows))
            {
                possible.AddRange(Character.s_characters.OfType<Player>().Select(p => new KeyValuePair<RandomEvent, Vector3>(ev, p.transform.position)));
            }
        }
        return possible;
    }

    public RandomEvent GetCurrentRandomEvent() => m_randomEvent;

    /// A client takes the event that the server sends; the server holds its own.
    public void RPC_SetEvent(long sender, string eventName, float time, Vector3 pos)
    {
        if (!ZNet.instance.IsServer())
        {
            m_randomEvent = null;
            SetRandomEventByName(eventName, pos);
            if (m_randomEvent != null)
            {
                m_randomEvent.m_time = time;
            }
        }
    }

    public void SetRandomEventByName(string name, Vector3 pos)
    {
        RandomEvent ev = m_events.Find(e => e.m_name == name);
        if (ev != null)
        {
            SetRandomEvent(ev.Clone(), pos);
        }
    }

    private void SetRandomEvent(RandomEvent ev, Vector3 pos)
    {
        m_randomEvent = ev;
        ev.m_time = 0f;
        ev.m_pos = pos;
    }
}

public class SpawnSystem : MonoBehaviour
{
    public class SpawnData
    {
        public string m_name = "";
        public GameObject m_prefab;
        public Heightmap.Biome m_biome = Heightmap.Biome.Meadows;
        public int m_maxSpawned = 1;
        public int m_minLevel = 1;
        public int m_maxLevel = 1;
        public bool m_huntPlayer;
        public float m_minAltitude = -1000f;

        public SpawnData Clone() => (SpawnData)MemberwiseClone();
    }

    /// On the server, the running event's spawns.
    private void Update()
    {
        RandomEvent ev = RandEventSystem.instance.GetCurrentRandomEvent();
        if (ZNet.instance.IsServer() && ev != null)
        {
            UpdateSpawnList(ev.m_spawn, true);
        }
    }

    /// Tops each spawn up to its count at the event's place; a mob rolled above level 1 is set
    /// to that level.
    public void UpdateSpawnList(List<SpawnData> spawners, bool eventSpawners)
    {
        Vector3 center = RandEventSystem.instance.GetCurrentRandomEvent()?.m_pos ?? transform.position;
        foreach (SpawnData spawn in spawners.Where(s => s.m_prefab))
        {
            int count = BaseAI.GetAllInstances().Count(ai => ai.IsEventCreature() == eventSpawners && ai.name == spawn.m_prefab.name + "(Clone)");
            for (; count < spawn.m_maxSpawned; count++)
            {
                Vector3 spawnPoint = center + new Vector3(UnityEngine.Random.Range(-20f, 20f), 0f, UnityEngine.Random.Range(-20f, 20f));
                if (IsSpawnPointGood(spawn, ref spawnPoint))
                {
                    GameObject mob = Instantiate(spawn.m_prefab);
                    mob.transform.position = spawnPoint;
                    int level = UnityEngine.Random.Range(spawn.m_minLevel, spawn.m_maxLevel + 1);
                    if (level > 1)
                    {
                        mob.GetComponent<Character>().SetLevel(level);
                    }
                    mob.GetComponent<BaseAI>().m_eventCreature = eventSpawners;
                }
            }
        }
    }

    /// A point is good in the spawn's biome (the stand-in's world is one meadow) at or above its
    /// lowest altitude.
    public bool IsSpawnPointGood(SpawnData spawn, ref Vector3 spawnPoint) =>
        (spawn.m_biome & Heightmap.Biome.Meadows) != 0 && spawnPoint.y >= spawn.m_minAltitude;
}
