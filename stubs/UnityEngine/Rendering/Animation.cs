// Stand-in for UnityEngine.Animator: parameters and the played state are kept; no clip is sampled and no transition runs,
// so a state becomes current only when Play names it.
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

    public class Animator : Behaviour
    {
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
        public void Play(int stateNameHash, int layer, float normalizedTime) => current = new AnimatorStateInfo { hash = stateNameHash != 0 ? stateNameHash : current.hash, start = Time.time - normalizedTime };
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => current;
        public bool IsInTransition(int layerIndex) => false;
        public void Rebind() { bools.Clear(); triggers.Clear(); current = new AnimatorStateInfo(); }
    }
}
