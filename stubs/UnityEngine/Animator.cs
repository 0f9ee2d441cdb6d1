// Stand-in for the Unity engine: Animator and its controller, states and parameters, StateMachineBehaviour,
// AnimationClip and its AnimationEvents. No pose is animated. Parameters are kept and returned; each layer has a
// current state whose normalised time runs with the animator's speed; Play/CrossFade switch states at the animator's
// next update (the frame's, or Update(dt)), calling the state's behaviours (OnStateEnter/Update/Exit) and the clip's
// events as Unity does. A controller holds what Unity's controller asset would: parameters with defaults, states with
// clips, a state that follows when one ends, transitions taken when a trigger or bool is set, and the state
// behaviours. The start builds these with AddParameter/AddState/AddTransition (and AnimationClip.AddEvent); without
// a controller a played state is kept with a length of one second.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType
    {
        Float = 1,
        Int = 3,
        Bool = 4,
        Trigger = 9
    }

    public enum AnimatorCullingMode
    {
        AlwaysAnimate = 0,
        CullUpdateTransforms = 1,
        CullCompletely = 2
    }

    public enum AnimatorUpdateMode
    {
        Normal = 0,
        AnimatePhysics = 1,
        UnscaledTime = 2
    }

    public class AnimatorControllerParameter
    {
        public string name { get; set; }
        public int nameHash { get { return Animator.StringToHash(name); } }
        public AnimatorControllerParameterType type { get; set; }
        public float defaultFloat { get; set; }
        public int defaultInt { get; set; }
        public bool defaultBool { get; set; }
    }

    public struct AnimatorStateInfo
    {
        private int m_FullPath;
        private int m_ShortName;
        private float m_NormalizedTime;
        private float m_Length;
        private bool m_Loop;

        internal AnimatorStateInfo(int fullPath, int shortName, float normalizedTime, float length, bool loop)
        {
            m_FullPath = fullPath;
            m_ShortName = shortName;
            m_NormalizedTime = normalizedTime;
            m_Length = length;
            m_Loop = loop;
        }

        public int fullPathHash { get { return m_FullPath; } }
        public int shortNameHash { get { return m_ShortName; } }
        public float normalizedTime { get { return m_NormalizedTime; } }
        public float length { get { return m_Length; } }
        public bool loop { get { return m_Loop; } }

        /// <summary>True for the state's name or its "Layer.State" path.</summary>
        public bool IsName(string name)
        {
            int hash = Animator.StringToHash(name);
            return hash == m_ShortName || hash == m_FullPath;
        }
    }

    public class Motion : Object
    {
    }

    /// <summary>A call of functionName on the animated object's scripts when the clip passes time (seconds).</summary>
    public sealed class AnimationEvent
    {
        public string functionName { get; set; }
        public float time { get; set; }
        public float floatParameter { get; set; }
        public int intParameter { get; set; }
        public string stringParameter { get; set; }
        public Object objectReferenceParameter { get; set; }

        /// <summary>The parameter for a method taking one of the given type, as Unity chooses it.</summary>
        internal object ArgumentFor(Type type)
        {
            if (type == typeof(float))
                return floatParameter;
            if (type == typeof(int))
                return intParameter;
            if (type.IsEnum)
                return Enum.ToObject(type, intParameter);
            if (type == typeof(string))
                return stringParameter;
            if (type == typeof(AnimationEvent))
                return this;
            return objectReferenceParameter;
        }
    }

    public class AnimationClip : Motion
    {
        private float m_Length = 1f;
        private readonly List<AnimationEvent> m_Events = new List<AnimationEvent>();

        /// <summary>Seconds; settable here, as the start has no curves to derive it from.</summary>
        public float length { get { return m_Length; } set { m_Length = value; } }

        public bool isLooping { get; set; }

        public AnimationEvent[] events
        {
            get { return m_Events.ToArray(); }
            set
            {
                m_Events.Clear();
                if (value != null)
                    m_Events.AddRange(value);
            }
        }

        public void AddEvent(AnimationEvent evt)
        {
            m_Events.Add(evt);
        }

        internal List<AnimationEvent> Events { get { return m_Events; } }
    }

    public class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }

        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }

        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public class RuntimeAnimatorController : Object
    {
        internal sealed class State
        {
            public string name;
            public int layer, hash, fullPathHash;
            public AnimationClip clip;
            public string next;
            public StateMachineBehaviour[] behaviours;
            public float length { get { return clip != null ? Mathf.Max(clip.length, 1e-4f) : 1f; } }
        }

        internal sealed class Transition
        {
            public string from, to;
            public int parameter;
            public bool whenCleared;
        }

        internal readonly List<AnimatorControllerParameter> parameters = new List<AnimatorControllerParameter>();
        internal readonly List<State> states = new List<State>();
        internal readonly List<Transition> transitions = new List<Transition>();

        public AnimationClip[] animationClips
        {
            get
            {
                List<AnimationClip> clips = new List<AnimationClip>();
                foreach (State s in states)
                {
                    if (s.clip != null && !clips.Contains(s.clip))
                        clips.Add(s.clip);
                }
                return clips.ToArray();
            }
        }

        // ---------------------------------------------------------------- for the start (Unity's controller asset)

        public RuntimeAnimatorController AddParameter(string name, AnimatorControllerParameterType type, float defaultValue = 0f)
        {
            parameters.Add(new AnimatorControllerParameter
            {
                name = name,
                type = type,
                defaultFloat = defaultValue,
                defaultInt = (int)defaultValue,
                defaultBool = defaultValue != 0f
            });
            return this;
        }

        /// <summary>A state of a layer, playing clip (its length; one second without); next is the state that
        /// follows when it ends (null: it stays). The first state of a layer is the layer's default.</summary>
        public RuntimeAnimatorController AddState(string name, AnimationClip clip = null, int layer = 0, string next = null,
                                                  params StateMachineBehaviour[] behaviours)
        {
            states.Add(new State
            {
                name = name,
                layer = layer,
                hash = Animator.StringToHash(name),
                fullPathHash = Animator.StringToHash(Animator.LayerName(layer) + "." + name),
                clip = clip,
                next = next,
                behaviours = behaviours ?? new StateMachineBehaviour[0]
            });
            return this;
        }

        /// <summary>Goes from state from (null: any state) to state to when the trigger or bool parameter is set
        /// ("!name": when the bool is cleared).</summary>
        public RuntimeAnimatorController AddTransition(string from, string to, string parameter)
        {
            bool cleared = parameter.StartsWith("!");
            transitions.Add(new Transition { from = from, to = to, parameter = Animator.StringToHash(parameter.TrimStart('!')), whenCleared = cleared });
            return this;
        }

        internal State Find(int layer, int hash)
        {
            foreach (State s in states)
            {
                if ((s.layer == layer || layer < 0) && (s.hash == hash || s.fullPathHash == hash))
                    return s;
            }
            return null;
        }
    }

    public class Animator : Behaviour
    {
        private sealed class Layer
        {
            public RuntimeAnimatorController.State state;
            public float time;
            public float eventSeconds;      // how far into the clip its events have fired
            public float weight;
            public RuntimeAnimatorController.State pending;
            public float pendingTime;
        }

        [SerializeField] private RuntimeAnimatorController m_Controller;
        [SerializeField] private float m_Speed = 1f;
        [SerializeField] private AnimatorCullingMode m_CullingMode;
        [SerializeField] private AnimatorUpdateMode m_UpdateMode;

        /// <summary>What the animator holds while it runs; a copy of the animator (Instantiate) starts with its own.</summary>
        private sealed class Playing
        {
            public Animator owner;
            public bool bound;
            public readonly Dictionary<int, float> values = new Dictionary<int, float>();
            public readonly List<AnimatorControllerParameter> parameters = new List<AnimatorControllerParameter>();
            public readonly List<Layer> layers = new List<Layer>();
            public readonly Dictionary<StateMachineBehaviour, StateMachineBehaviour> behaviours =
                new Dictionary<StateMachineBehaviour, StateMachineBehaviour>();
        }

        private Playing m_Playing;

        private Playing Run
        {
            get
            {
                if (m_Playing == null || !ReferenceEquals(m_Playing.owner, this))
                    m_Playing = new Playing { owner = this };
                return m_Playing;
            }
        }

        private Dictionary<int, float> Values { get { return Run.values; } }
        private List<AnimatorControllerParameter> Params { get { return Run.parameters; } }
        private List<Layer> Layers { get { return Run.layers; } }
        private Dictionary<StateMachineBehaviour, StateMachineBehaviour> OwnBehaviours { get { return Run.behaviours; } }
        private bool Bound { get { return Run.bound; } set { Run.bound = value; } }

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return m_Controller; }
            set
            {
                m_Controller = value;
                Bound = false;
            }
        }

        public float speed { get { return m_Speed; } set { m_Speed = value; } }

        public AnimatorCullingMode cullingMode { get { return m_CullingMode; } set { m_CullingMode = value; } }

        public AnimatorUpdateMode updateMode { get { return m_UpdateMode; } set { m_UpdateMode = value; } }

        /// <summary>An animator with a controller on an active object, enabled.</summary>
        public bool isInitialized { get { return m_Controller != null && isActiveAndEnabled; } }

        public AnimatorControllerParameter[] parameters
        {
            get
            {
                Bind();
                return Params.ToArray();
            }
        }

        public int parameterCount { get { return parameters.Length; } }

        // ---------------------------------------------------------------- names

        private static readonly uint[] s_Crc = BuildCrc();

        private static uint[] BuildCrc()
        {
            uint[] table = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                uint c = i;
                for (int k = 0; k < 8; k++)
                    c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                table[i] = c;
            }
            return table;
        }

        /// <summary>The CRC-32 of the name's UTF-8 bytes: the same number for the same name on every run.</summary>
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
                crc = s_Crc[(crc ^ b) & 0xFF] ^ (crc >> 8);
            return unchecked((int)(crc ^ 0xFFFFFFFFu));
        }

        internal static string LayerName(int layer)
        {
            return layer == 0 ? "Base Layer" : "Layer " + layer;
        }

        // ---------------------------------------------------------------- parameters

        public void SetFloat(string name, float value) { Set(name, StringToHash(name), AnimatorControllerParameterType.Float, value); }
        public void SetFloat(int id, float value) { Set(null, id, AnimatorControllerParameterType.Float, value); }

        /// <summary>Moves the value toward the target as a damper of dampTime seconds would over deltaTime.</summary>
        public void SetFloat(int id, float value, float dampTime, float deltaTime)
        {
            float current = GetFloat(id);
            float k = dampTime > 0f ? Mathf.Clamp01(deltaTime / dampTime) : 1f;
            SetFloat(id, current + (value - current) * k);
        }

        public float GetFloat(string name) { return Get(StringToHash(name)); }
        public float GetFloat(int id) { return Get(id); }
        public void SetInteger(string name, int value) { Set(name, StringToHash(name), AnimatorControllerParameterType.Int, value); }
        public void SetInteger(int id, int value) { Set(null, id, AnimatorControllerParameterType.Int, value); }
        public int GetInteger(string name) { return (int)Get(StringToHash(name)); }
        public int GetInteger(int id) { return (int)Get(id); }
        public void SetBool(string name, bool value) { Set(name, StringToHash(name), AnimatorControllerParameterType.Bool, value ? 1f : 0f); }
        public void SetBool(int id, bool value) { Set(null, id, AnimatorControllerParameterType.Bool, value ? 1f : 0f); }
        public bool GetBool(string name) { return Get(StringToHash(name)) != 0f; }
        public bool GetBool(int id) { return Get(id) != 0f; }
        public void SetTrigger(string name) { Set(name, StringToHash(name), AnimatorControllerParameterType.Trigger, 1f); }
        public void SetTrigger(int id) { Set(null, id, AnimatorControllerParameterType.Trigger, 1f); }
        public void ResetTrigger(string name) { Set(name, StringToHash(name), AnimatorControllerParameterType.Trigger, 0f); }
        public void ResetTrigger(int id) { Set(null, id, AnimatorControllerParameterType.Trigger, 0f); }

        private void Set(string name, int id, AnimatorControllerParameterType type, float value)
        {
            Bind();
            if (!Values.ContainsKey(id))
                Params.Add(new AnimatorControllerParameter { name = name ?? id.ToString(), type = type });
            Values[id] = value;
        }

        private float Get(int id)
        {
            Bind();
            float value;
            return Values.TryGetValue(id, out value) ? value : 0f;
        }

        // ---------------------------------------------------------------- layers and states

        public float GetLayerWeight(int layerIndex) { return GetLayer(layerIndex).weight; }

        public void SetLayerWeight(int layerIndex, float weight) { GetLayer(layerIndex).weight = weight; }

        public bool HasState(int layerIndex, int stateID)
        {
            return m_Controller != null && m_Controller.Find(layerIndex, stateID) != null;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            Layer layer = GetLayer(layerIndex);
            // As in Unity, an animator enabled (or activated) is in its default state before its first update.
            if (layer.state == null)
                return Info(layer.pending, layer.pendingTime);
            return Info(layer.state, layer.time);
        }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            Play(StringToHash(stateName), layer, normalizedTime, stateName);
        }

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            Play(stateNameHash, layer, normalizedTime, null);
        }

        /// <summary>As Play: the state is switched to at once, without a blend.</summary>
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            Play(stateName, layer, normalizedTime);
        }

        public void CrossFade(int stateNameHash, float normalizedTransitionDuration, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            Play(stateNameHash, layer, normalizedTime);
        }

        private void Play(int hash, int layerIndex, float normalizedTime, string name)
        {
            Bind();
            RuntimeAnimatorController.State state = m_Controller != null ? m_Controller.Find(layerIndex, hash) : null;
            if (state == null)
            {
                if (m_Controller != null && m_Controller.states.Count > 0)
                {
                    Debug.LogWarning("Animator.GotoState: State could not be found");
                    return;
                }
                int l = Mathf.Max(0, layerIndex);
                state = new RuntimeAnimatorController.State
                {
                    name = name,
                    layer = l,
                    hash = hash,
                    fullPathHash = name != null ? StringToHash(LayerName(l) + "." + name) : hash,
                    behaviours = new StateMachineBehaviour[0]
                };
            }
            Layer layer = GetLayer(state.layer);
            // Without a time the state starts over, unless it is the one already playing.
            if (float.IsNegativeInfinity(normalizedTime))
                normalizedTime = layer.state != null && layer.state.hash == state.hash ? layer.time : 0f;
            layer.pending = state;
            layer.pendingTime = normalizedTime;
        }

        /// <summary>Unity 5's Animator.Stop ends the recorder's playback mode, which this stand-in never enters (it has
        /// no recorder): the animator goes on as before, as in Unity; callers disable it next.</summary>
        public void Stop()
        {
            // Nothing to end: see above.
        }

        public T GetBehaviour<T>() where T : StateMachineBehaviour
        {
            T[] all = GetBehaviours<T>();
            return all.Length > 0 ? all[0] : null;
        }

        public T[] GetBehaviours<T>() where T : StateMachineBehaviour
        {
            Bind();
            List<T> found = new List<T>();
            foreach (StateMachineBehaviour b in OwnBehaviours.Values)
            {
                T t = b as T;
                if (t != null)
                    found.Add(t);
            }
            return found.ToArray();
        }

        /// <summary>Back to the controller's defaults: parameter values and each layer's first state.</summary>
        public void Rebind()
        {
            Bound = false;
            Bind();
        }

        /// <summary>Runs the animator by deltaTime seconds (scaled by speed): pending plays, transitions, state
        /// times and the state behaviours.</summary>
        public void Update(float deltaTime)
        {
            Bind();
            for (int i = 0; i < Layers.Count; i++)
            {
                Layer layer = Layers[i];
                if (layer.pending != null)
                {
                    RuntimeAnimatorController.State pending = layer.pending;
                    layer.pending = null;
                    Enter(i, pending, layer.pendingTime);
                }
                TakeTransition(i);
                if (layer.state == null)
                    continue;
                layer.time += deltaTime * m_Speed / StateLength(layer.state);
                FireEvents(layer);
                if (layer.state.next != null && layer.time >= 1f)
                {
                    RuntimeAnimatorController.State next = m_Controller.Find(i, StringToHash(layer.state.next));
                    if (next != null)
                        Enter(i, next, 0f);
                }
                foreach (StateMachineBehaviour b in StateBehaviours(layer.state))
                    b.OnStateUpdate(this, Info(layer.state, layer.time), i);
            }
        }

        /// <summary>As in Unity, an animator that is disabled or deactivated loses its state and parameters.</summary>
        private void OnDisable()
        {
            Bound = false;
        }

        private void Update()
        {
            Update(m_UpdateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime);
        }

        private void TakeTransition(int layerIndex)
        {
            if (m_Controller == null)
                return;
            Layer layer = Layers[layerIndex];
            foreach (RuntimeAnimatorController.Transition t in m_Controller.transitions)
            {
                if (t.from != null && (layer.state == null || layer.state.name != t.from))
                    continue;
                RuntimeAnimatorController.State to = m_Controller.Find(layerIndex, StringToHash(t.to));
                float value;
                bool set = Values.TryGetValue(t.parameter, out value) && value != 0f;
                if (to == null || set == t.whenCleared)
                    continue;
                if (t.from == null && layer.state == to)
                    continue;
                foreach (AnimatorControllerParameter p in Params)
                {
                    if (p.nameHash == t.parameter && p.type == AnimatorControllerParameterType.Trigger)
                        Values[t.parameter] = 0f;
                }
                Enter(layerIndex, to, 0f);
                return;
            }
        }

        private void Enter(int layerIndex, RuntimeAnimatorController.State state, float normalizedTime)
        {
            Layer layer = Layers[layerIndex];
            RuntimeAnimatorController.State old = layer.state;
            if (old != null)
            {
                foreach (StateMachineBehaviour b in StateBehaviours(old))
                    b.OnStateExit(this, Info(old, layer.time), layerIndex);
            }
            layer.state = state;
            layer.time = normalizedTime;
            // Events at the very point the state starts from fire too.
            layer.eventSeconds = normalizedTime * StateLength(state) - 1e-5f;
            foreach (StateMachineBehaviour b in StateBehaviours(state))
                b.OnStateEnter(this, Info(state, normalizedTime), layerIndex);
        }

        /// <summary>Calls the clip's events passed since the last update (each lap again when the clip loops).</summary>
        private void FireEvents(Layer layer)
        {
            RuntimeAnimatorController.State state = layer.state;
            float from = layer.eventSeconds, to = layer.time * StateLength(state);
            layer.eventSeconds = to;
            if (state.clip == null || state.clip.Events.Count == 0 || to <= from)
                return;
            float length = StateLength(state);
            foreach (AnimationEvent e in state.clip.Events.ToArray())
            {
                int first = state.clip.isLooping ? Mathf.Max(0, Mathf.CeilToInt((from - e.time) / length)) : 0;
                int last = state.clip.isLooping ? Mathf.FloorToInt((to - e.time) / length) : 0;
                for (int lap = first; lap <= last; lap++)
                {
                    float at = e.time + lap * length;
                    if (at > from && at <= to)
                        FireEvent(e);
                }
            }
        }

        /// <summary>Sends the event to each script on the animator's object that has the function.</summary>
        private void FireEvent(AnimationEvent e)
        {
            bool received = false;
            foreach (MonoBehaviour script in GetComponents<MonoBehaviour>())
            {
                System.Reflection.MethodInfo method = Engine.FindMethod(script.GetType(), e.functionName, -1);
                if (method == null)
                    continue;
                received = true;
                System.Reflection.ParameterInfo[] ps = method.GetParameters();
                Engine.SendMessage(script, e.functionName, ps.Length == 1 ? e.ArgumentFor(ps[0].ParameterType) : null, -1);
            }
            if (!received)
                Debug.LogError("AnimationEvent '" + e.functionName + "' on '" + name + "' has no receiver.");
        }

        private AnimatorStateInfo Info(RuntimeAnimatorController.State state, float time)
        {
            if (state == null)
                return default(AnimatorStateInfo);
            bool loop = state.clip != null && state.clip.isLooping;
            return new AnimatorStateInfo(state.fullPathHash, state.hash, time, StateLength(state), loop);
        }

        private static float StateLength(RuntimeAnimatorController.State state)
        {
            return state.length;
        }

        /// <summary>This animator's own copies of a state's behaviours (each animator has its own, as in Unity).</summary>
        private IEnumerable<StateMachineBehaviour> StateBehaviours(RuntimeAnimatorController.State state)
        {
            foreach (StateMachineBehaviour shared in state.behaviours)
            {
                if (shared != null)
                    yield return Own(shared);
            }
        }

        private StateMachineBehaviour Own(StateMachineBehaviour shared)
        {
            StateMachineBehaviour own;
            if (!OwnBehaviours.TryGetValue(shared, out own))
                OwnBehaviours[shared] = own = Instantiate(shared);
            return own;
        }

        private Layer GetLayer(int index)
        {
            Bind();
            while (Layers.Count <= index)
                Layers.Add(new Layer { weight = Layers.Count == 0 ? 1f : 0f });
            return Layers[Mathf.Max(0, index)];
        }

        /// <summary>Takes the controller's parameters, layers, default states and behaviours the first time they are
        /// needed (and again after the controller changes or Rebind).</summary>
        private void Bind()
        {
            if (Bound)
                return;
            Bound = true;
            Values.Clear();
            Params.Clear();
            Layers.Clear();
            OwnBehaviours.Clear();
            if (m_Controller == null)
                return;
            foreach (AnimatorControllerParameter p in m_Controller.parameters)
            {
                Params.Add(p);
                Values[p.nameHash] = p.type == AnimatorControllerParameterType.Float ? p.defaultFloat
                                     : p.type == AnimatorControllerParameterType.Int ? p.defaultInt
                                     : p.type == AnimatorControllerParameterType.Bool && p.defaultBool ? 1f : 0f;
            }
            foreach (RuntimeAnimatorController.State s in m_Controller.states)
            {
                // Copies are made here so that GetBehaviours sees every state's behaviours at once.
                foreach (StateMachineBehaviour b in s.behaviours)
                {
                    if (b != null)
                        Own(b);
                }
                Layer layer = GetLayer(s.layer);
                if (layer.state == null && layer.pending == null)
                {
                    layer.pending = s;
                    layer.pendingTime = 0f;
                }
            }
        }
    }
}
