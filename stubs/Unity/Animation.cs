// Stand-in for UnityEngine's animation types: an Animator keeps its parameters and speed, plays nothing.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum AvatarIKGoal { LeftFoot = 0, RightFoot = 1, LeftHand = 2, RightHand = 3 }
    public enum AvatarIKHint { LeftKnee = 0, RightKnee = 1, LeftElbow = 2, RightElbow = 3 }
    public enum AnimatorCullingMode { AlwaysAnimate = 0, CullUpdateTransforms = 1, CullCompletely = 2 }
    public enum AnimatorUpdateMode { Normal = 0, AnimatePhysics = 1, UnscaledTime = 2 }
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }
    public enum HumanBodyBones { Hips = 0, LeftUpperLeg, RightUpperLeg, LeftLowerLeg, RightLowerLeg, LeftFoot, RightFoot, Spine, Chest, Neck, Head, LeftShoulder, RightShoulder, LeftUpperArm, RightUpperArm, LeftLowerArm, RightLowerArm, LeftHand, RightHand, LastBone = 55 }
    public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8 }

    public class Motion : Object { public float averageDuration => 0f; public bool isLooping { get; set; } }
    public sealed class AnimationClip : Motion
    {
        public float length { get; set; }
        public float frameRate { get; set; } = 60f;
        public WrapMode wrapMode { get; set; }
        public bool legacy { get; set; }
        public Bounds localBounds { get; set; }
        public AnimationEvent[] events { get; set; } = new AnimationEvent[0];
        public void AddEvent(AnimationEvent evt) => events = events.Concat(new[] { evt }).ToArray();
        /// <summary>
        /// Unlike Unity, which stores the curve on the clip, this keeps no curve: it only stretches
        /// length to the time of the curve's last key, so a curve ending at 2.5 lifts a 1-second
        /// clip to 2.5, and a null or empty curve changes nothing.
        /// </summary>
        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve) { if (curve != null && curve.length > 0) length = Math.Max(length, curve.keys[curve.length - 1].time); }
        public void SampleAnimation(GameObject go, float time) { }
    }
    public sealed class AnimationEvent
    {
        public float time { get; set; }
        public string functionName { get; set; }
        public string stringParameter { get; set; }
        public float floatParameter { get; set; }
        public int intParameter { get; set; }
        public Object objectReferenceParameter { get; set; }
    }
    public class RuntimeAnimatorController : Object { public AnimationClip[] animationClips { get; set; } = new AnimationClip[0]; }
    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        readonly Dictionary<string, AnimationClip> m_Over = new Dictionary<string, AnimationClip>();
        public AnimatorOverrideController() { }
        public AnimatorOverrideController(RuntimeAnimatorController controller) { runtimeAnimatorController = controller; if (controller != null) animationClips = controller.animationClips; }
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public AnimationClip this[string name] { get => m_Over.TryGetValue(name, out var c) ? c : animationClips.FirstOrDefault(a => a.name == name); set => m_Over[name] = value; }
        public AnimationClip this[AnimationClip clip] { get => clip == null ? null : this[clip.name]; set { if (clip != null) m_Over[clip.name] = value; } }
        public int overridesCount => animationClips.Length;
        public void GetOverrides(List<KeyValuePair<AnimationClip, AnimationClip>> overrides) { overrides.Clear(); foreach (var c in animationClips) overrides.Add(new KeyValuePair<AnimationClip, AnimationClip>(c, m_Over.TryGetValue(c.name, out var o) ? o : null)); }
        public void ApplyOverrides(IList<KeyValuePair<AnimationClip, AnimationClip>> overrides) { foreach (var kv in overrides) if (kv.Key != null) m_Over[kv.Key.name] = kv.Value; }
    }
    /// <summary>
    /// isValid and isHuman are always true here, while Unity reports the avatar's real state.
    /// </summary>
    public class Avatar : Object { public bool isValid => true; public bool isHuman => true; }
    public class AnimatorControllerParameter { public string name { get; set; } public AnimatorControllerParameterType type { get; set; } public float defaultFloat { get; set; } public int defaultInt { get; set; } public bool defaultBool { get; set; } public int nameHash => Animator.StringToHash(name); }
    public struct AnimatorStateInfo
    {
        public int fullPathHash { get; set; } public int shortNameHash { get; set; } public float normalizedTime { get; set; } public float length { get; set; } public float speed { get; set; } public bool loop { get; set; }
        public bool IsName(string name) => Animator.StringToHash(name) == shortNameHash || Animator.StringToHash(name) == fullPathHash;
        public bool IsTag(string tag) => false;
    }
    public struct AnimatorClipInfo { public AnimationClip clip { get; set; } public float weight { get; set; } }

    public class Animator : Behaviour
    {
        readonly Dictionary<int, float> m_Floats = new Dictionary<int, float>();
        readonly Dictionary<int, int> m_Ints = new Dictionary<int, int>();
        readonly Dictionary<int, bool> m_Bools = new Dictionary<int, bool>();
        readonly HashSet<int> m_Triggers = new HashSet<int>();
        readonly Dictionary<int, (int state, float time)> m_Layers = new Dictionary<int, (int, float)>();
        readonly Dictionary<int, float> m_LayerWeights = new Dictionary<int, float>();
        readonly Dictionary<AvatarIKGoal, (Vector3 p, Quaternion r, float pw, float rw)> m_IK = new Dictionary<AvatarIKGoal, (Vector3, Quaternion, float, float)>();
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public Avatar avatar { get; set; }
        public float speed { get; set; } = 1f;
        public bool applyRootMotion { get; set; }
        public bool isHuman => avatar != null;
        public bool isInitialized => true;
        public bool hasBoundPlayables => runtimeAnimatorController != null;
        public bool keepAnimatorStateOnDisable { get; set; }
        public bool fireEvents { get; set; } = true;
        public bool logWarnings { get; set; } = true;
        public AnimatorCullingMode cullingMode { get; set; }
        public AnimatorUpdateMode updateMode { get; set; }
        public int layerCount { get; set; } = 1;
        public AnimatorControllerParameter[] parameters { get; set; } = new AnimatorControllerParameter[0];
        public int parameterCount => parameters.Length;
        public Vector3 deltaPosition => Vector3.zero;
        public Quaternion deltaRotation => Quaternion.identity;
        public Vector3 velocity => Vector3.zero;
        public Vector3 rootPosition { get => transform.position; set => transform.position = value; }
        public Quaternion rootRotation { get => transform.rotation; set => transform.rotation = value; }
        public Vector3 bodyPosition { get; set; }
        public Quaternion bodyRotation { get; set; } = Quaternion.identity;
        public float humanScale => 1f;
        public static int StringToHash(string name)
        {
            // CRC32 of the name, as Unity uses.
            uint crc = 0xFFFFFFFFu;
            foreach (var b in System.Text.Encoding.UTF8.GetBytes(name ?? "")) { crc ^= b; for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1; }
            return (int)(crc ^ 0xFFFFFFFFu);
        }
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public float GetFloat(int id) => m_Floats.TryGetValue(id, out var v) ? v : 0f;
        public void SetFloat(string name, float value) => SetFloat(StringToHash(name), value);
        public void SetFloat(int id, float value) => m_Floats[id] = value;
        /// <summary>
        /// The damped overload ignores dampTime and deltaTime and sets the value at once, where
        /// Unity moves toward it over time.
        /// </summary>
        public void SetFloat(string name, float value, float dampTime, float deltaTime) => SetFloat(name, value);
        public int GetInteger(string name) => GetInteger(StringToHash(name));
        public int GetInteger(int id) => m_Ints.TryGetValue(id, out var v) ? v : 0;
        public void SetInteger(string name, int value) => SetInteger(StringToHash(name), value);
        public void SetInteger(int id, int value) => m_Ints[id] = value;
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => m_Bools.TryGetValue(id, out var v) && v;
        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
        public void SetBool(int id, bool value) => m_Bools[id] = value;
        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        /// <summary>
        /// A trigger stays set until ResetTrigger, since no transition consumes it as one would in
        /// Unity.
        /// </summary>
        public void SetTrigger(int id) => m_Triggers.Add(id);
        public void ResetTrigger(string name) => ResetTrigger(StringToHash(name));
        public void ResetTrigger(int id) => m_Triggers.Remove(id);
        /// <summary>Stand-in: whether a trigger is set and not yet reset.</summary>
        public bool IsTriggerSet(string name) => m_Triggers.Contains(StringToHash(name));
        public bool IsParameterControlledByCurve(string name) => false;
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) => Play(StringToHash(stateName), layer, normalizedTime);
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity) => m_Layers[Math.Max(0, layer)] = (stateNameHash, float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime);
        public void PlayInFixedTime(string stateName, int layer = -1, float fixedTime = float.NegativeInfinity) => Play(stateName, layer, fixedTime);
        /// <summary>
        /// CrossFade jumps straight to the state and ignores the transition duration, so no blend
        /// is ever reported, unlike Unity.
        /// </summary>
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity) => Play(stateName, layer, normalizedTimeOffset);
        public void CrossFade(int stateHash, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity) => Play(stateHash, layer, normalizedTimeOffset);
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f) => Play(stateName, layer, fixedTimeOffset);
        /// <summary>
        /// The info always has length 1, equal short and full-path hashes, and the normalizedTime
        /// that Play stored, since nothing advances it; in Unity the full-path hash includes the
        /// layer name and the time moves as the state plays.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { var s = m_Layers.TryGetValue(layerIndex, out var v) ? v : (0, 0f); return new AnimatorStateInfo { shortNameHash = s.Item1, fullPathHash = s.Item1, normalizedTime = s.Item2, speed = speed, length = 1f }; }
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) => default;
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex) => new AnimatorClipInfo[0];
        public bool IsInTransition(int layerIndex) => false;
        public bool HasState(int layerIndex, int stateID) => true;
        public float GetLayerWeight(int layerIndex) => m_LayerWeights.TryGetValue(layerIndex, out var w) ? w : layerIndex == 0 ? 1f : 0f;
        public void SetLayerWeight(int layerIndex, float weight) => m_LayerWeights[layerIndex] = weight;
        public string GetLayerName(int layerIndex) => "Layer " + layerIndex;
        public int GetLayerIndex(string layerName) => -1;
        /// <summary>
        /// Always null here, even for a humanoid avatar, where Unity returns the bone's transform.
        /// </summary>
        public Transform GetBoneTransform(HumanBodyBones humanBoneId) => null;
        public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition) { var v = Ik(goal); m_IK[goal] = (goalPosition, v.r, v.pw, v.rw); }
        public void SetIKRotation(AvatarIKGoal goal, Quaternion goalRotation) { var v = Ik(goal); m_IK[goal] = (v.p, goalRotation, v.pw, v.rw); }
        public void SetIKPositionWeight(AvatarIKGoal goal, float value) { var v = Ik(goal); m_IK[goal] = (v.p, v.r, value, v.rw); }
        public void SetIKRotationWeight(AvatarIKGoal goal, float value) { var v = Ik(goal); m_IK[goal] = (v.p, v.r, v.pw, value); }
        public Vector3 GetIKPosition(AvatarIKGoal goal) => Ik(goal).p;
        public Quaternion GetIKRotation(AvatarIKGoal goal) => Ik(goal).r;
        public float GetIKPositionWeight(AvatarIKGoal goal) => Ik(goal).pw;
        public float GetIKRotationWeight(AvatarIKGoal goal) => Ik(goal).rw;
        (Vector3 p, Quaternion r, float pw, float rw) Ik(AvatarIKGoal g) => m_IK.TryGetValue(g, out var v) ? v : (Vector3.zero, Quaternion.identity, 0f, 0f);
        public void SetLookAtPosition(Vector3 lookAtPosition) { }
        public void SetLookAtWeight(float weight) { }
        public void Rebind() { m_Layers.Clear(); }
        /// <summary>
        /// Empty here; in Unity this evaluates the animator by deltaTime.
        /// </summary>
        public void Update(float deltaTime) { }
        public void WriteDefaultValues() { }
        public void StopPlayback() { }
    }
    public sealed class Animation : Behaviour, System.Collections.IEnumerable
    {
        public AnimationClip clip { get; set; }
        public bool playAutomatically { get; set; } = true;
        public WrapMode wrapMode { get; set; }
        public bool isPlaying { get; private set; }
        public bool Play() { isPlaying = clip != null; return isPlaying; }
        /// <summary>
        /// Always true here, even with no animation of that name, where Unity returns false.
        /// </summary>
        public bool Play(string animation) { isPlaying = true; return true; }
        public void Stop() => isPlaying = false;
        public void Stop(string name) => isPlaying = false;
        public bool IsPlaying(string name) => isPlaying;
        public void CrossFade(string animation, float fadeLength = 0.3f) => isPlaying = true;
        public void AddClip(AnimationClip clip, string newName) { }
        public System.Collections.IEnumerator GetEnumerator() { yield break; }
    }
}
