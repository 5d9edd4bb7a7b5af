// Stand-in for UnityEngine.Animator: parameters and the played state are kept; no clip is sampled. A state becomes current
// when Play names it, or when the clip of the state before it ends (the clips that a prefab's data file gives).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AnimatorControllerParameter
    {
        public string name { get; set; } = "";
    }

    public class RuntimeAnimatorController : Object { }

    public struct AnimatorStateInfo
    {
        internal int hash;
        internal float start;
        public float normalizedTime => hash == 0 ? 0f : Time.time - start;
        public bool IsName(string name) => hash != 0 && (Animator.StringToHash(name) == hash || Animator.StringToHash(name.Substring(name.LastIndexOf('.') + 1)) == hash);
    }

    // A state's clip as a prefab's data file gives it: the state's name, the clip's length in seconds, the method that its
    // end event calls on the object's scripts, and the state that the controller goes on to at its end.
    [Serializable]
    internal class AnimatorClip
    {
        public string name = "", endEvent = "", next = "";
        public float length;
    }

    public class Animator : Behaviour
    {
        [SerializeField] List<AnimatorClip> clips = new List<AnimatorClip>();
        static readonly List<Animator> playing = new List<Animator>();
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        readonly HashSet<string> triggers = new HashSet<string>();
        AnimatorStateInfo current;
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;
        public AnimatorControllerParameter[] parameters => bools.Keys.Concat(triggers).Distinct().Select(n => new AnimatorControllerParameter { name = n }).ToArray();
        public void SetBool(string name, bool value) => bools[name] = value;
        public void SetTrigger(string name) => triggers.Add(name);
        public static int StringToHash(string name)
        {
            unchecked { int h = (int)2166136261; foreach (var c in name ?? "") h = (h ^ c) * 16777619; return h; }
        }
        public void Play(string stateName) => Play(StringToHash(stateName), -1, 0f);
        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            current = new AnimatorStateInfo { hash = stateNameHash != 0 ? stateNameHash : current.hash, start = Time.time - normalizedTime };
            if (clips.Count > 0 && !playing.Contains(this)) playing.Add(this);
        }

        // Run by the frame loop after Update: a playing clip that has run its length ends, sends its end event and goes on
        // to its next state.
        internal static void Advance()
        {
            foreach (var a in playing.ToArray())
            {
                var clip = Object.Alive(a) ? a.clips.Find(c => StringToHash(c.name) == a.current.hash) : null;
                if (clip == null) { playing.Remove(a); continue; }
                if (!a.isActiveAndEnabled || Time.time - a.current.start < clip.length) continue;
                playing.Remove(a);
                if (clip.endEvent != "") a.gameObject.SendMessage(clip.endEvent, null);
                if (clip.next != "") a.Play(clip.next);
            }
        }
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => current;
        public bool IsInTransition(int layerIndex) => false;
        public void Rebind() { bools.Clear(); triggers.Clear(); current = new AnimatorStateInfo(); }
    }
}
