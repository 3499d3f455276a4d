// Stand-in for the Unity engine: only the members the plug-in and its host calls use. The
// host (the example or a test) sets the clock, the keys down, the GUI focus and the animator's
// states; the animator keeps its triggers in a set the host can read.
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
    }

    public class Transform
    {
        public Vector3 forward = new Vector3(0f, 0f, 1f);
    }

    public class MonoBehaviour : Object
    {
        public Transform transform = new Transform();

        // Calls the named message (Awake, Update, OnGUI, OnDestroy) as the engine does, private
        // ones included.
        public void SendMessage(string methodName) =>
            GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(this, null);
    }

    public static class Time
    {
        public static float time;
        public static int frameCount;
    }

    public static class Mathf
    {
        public static float Floor(float f) => (float)System.Math.Floor(f);
    }

    public enum KeyCode
    {
        None = 0,
        F1 = 282,
        F2 = 283,
        F3 = 284,
        F4 = 285,
        F5 = 286,
        F6 = 287,
        F7 = 288,
        F8 = 289,
        F9 = 290,
        F10 = 291,
        F11 = 292,
        F12 = 293,
    }

    public static class Input
    {
        // The keys pressed down this frame.
        public static readonly HashSet<KeyCode> KeysDown = new HashSet<KeyCode>();
        public static bool GetKeyDown(KeyCode key) => KeysDown.Contains(key);
    }

    public static class GUIUtility
    {
        // The id of the IMGUI control with keyboard focus; 0 when none has it.
        public static int keyboardControl;
    }

    public struct AnimatorStateInfo
    {
        public int tagHash;
        public int fullPathHash;
        public float normalizedTime;
        public float speed;
    }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip;
        public float weight;
    }

    public class AnimationClip : Object
    {
        public float length;
        public AnimationEvent[] events = new AnimationEvent[0];
    }

    public class AnimationEvent
    {
        public float time;
        public string functionName;
    }

    // One layer's states as the host sets them; every layer answers with them.
    public class Animator
    {
        public float speed = 1f;
        public int layerCount = 1;
        public bool inTransition;
        public AnimatorStateInfo current;
        public AnimatorStateInfo next;
        public readonly List<AnimatorClipInfo> currentClips = new List<AnimatorClipInfo>();
        public readonly List<AnimatorClipInfo> nextClips = new List<AnimatorClipInfo>();
        // The triggers set and not yet reset.
        public readonly HashSet<string> triggers = new HashSet<string>();

        public bool IsInTransition(int layer) => inTransition;
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) => current;
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layer) => inTransition ? next : default;
        public void GetCurrentAnimatorClipInfo(int layer, List<AnimatorClipInfo> clips) => clips.AddRange(currentClips);
        public void GetNextAnimatorClipInfo(int layer, List<AnimatorClipInfo> clips) { if (inTransition) clips.AddRange(nextClips); }
        public void SetTrigger(string name) => triggers.Add(name);
        public void ResetTrigger(string name) => triggers.Remove(name);

        // FNV-1a over the characters: the same string always gives the same hash.
        public static int StringToHash(string name)
        {
            unchecked
            {
                uint h = 2166136261;
                foreach (char c in name) h = (h ^ c) * 16777619;
                return (int)h;
            }
        }
    }
}
