// Stand-in for the game's water: a tile of water with a depth at each corner, whose waves rise
// and fall with time.
using UnityEngine;

public class WaterVolume : MonoBehaviour
{
    public Heightmap m_heightmap;
    public float m_forceDepth = -1f;
    public MeshRenderer m_waterSurface;
    /// The stand-in's sea is deep at every corner.
    private float[] m_normalizedDepth = { 1f, 1f, 1f, 1f };
    private float m_oneDepth = 1f;
    private Collider m_collider;

    public void Start()
    {
        m_collider = GetComponent<Collider>();
    }

    /// The wave height at a point, larger over deeper water.
    public float CalcWave(Vector3 worldPos, float depth, float waterTime, float waveFactor, float deepFactor)
    {
        return Mathf.Sin(worldPos.x * 0.1f + worldPos.z * 0.07f + waterTime) * waveFactor * (1f + depth * deepFactor);
    }
}
