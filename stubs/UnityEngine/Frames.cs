// Stand-in for the Unity engine's player loop: Time, Debug, and Frames.Run, the one call the
// host uses to run a frame.
using System;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine("[Info: Unity Log] " + message);
        public static void LogError(object message) => Console.WriteLine("[Error: Unity Log] " + message);
    }

    public static class Frames
    {
        /// Advances Time, runs Start on behaviours new to the loop, Update, the due
        /// InvokeRepeating calls, then the deferred Destroy calls.
        public static void Run(float deltaTime = 0.02f)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            MonoBehaviour.s_live.RemoveAll(b => !b);
            MonoBehaviour[] live = MonoBehaviour.s_live.ToArray();
            foreach (MonoBehaviour behaviour in live.Where(b => b && b.isActiveAndEnabled && !b.m_started))
            {
                behaviour.m_started = true;
                MonoBehaviour.Call(behaviour, "Start");
            }
            foreach (MonoBehaviour behaviour in live.Where(b => b && b.isActiveAndEnabled && b.m_started))
            {
                MonoBehaviour.Call(behaviour, "Update");
            }
            foreach (MonoBehaviour behaviour in live.Where(b => b && b.gameObject.activeInHierarchy))
            {
                foreach (MonoBehaviour.Invocation due in behaviour.m_invocations.Where(i => i.Next <= Time.time).ToList())
                {
                    due.Next += due.Rate;
                    MonoBehaviour.Call(behaviour, due.Method);
                }
            }
            Object.DestroyPending();
        }
    }
}
