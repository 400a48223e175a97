// Stand-in for the Unity engine's colliders: their shape gives the size of their bounds.
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool isTrigger { get; set; }

        public virtual Bounds bounds => new Bounds();
    }

    public class SphereCollider : Collider
    {
        public float radius { get; set; } = 0.5f;

        public override Bounds bounds => new Bounds { size = Vector3.one * (2f * radius) };
    }

    public class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = Vector3.one;

        public override Bounds bounds => new Bounds { size = size };
    }
}
