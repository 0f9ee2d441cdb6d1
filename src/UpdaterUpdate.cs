/*
 * Drives per-frame callbacks for registered elements through priority-ordered groups, run from
 * Unity's Update and LateUpdate on one persistent, lazily created updater object. Groups keep
 * their elements in packed arrays and join or leave the updater's two sorted lists only through
 * queued AddGroup and RemoveGroup requests. Enabling and disabling elements is queued the same way
 * inside each group. All queued changes are applied in UpdateGroupsAndElementsState, which runs
 * whenever the helper component attached in OnEnable raises either of its callbacks. Toggling
 * elements during the update loops therefore only queues work. Exceptions thrown by groups or
 * elements are logged and the loops continue.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UpdaterUpdate : MonoBehaviour
{
    /// <summary>
    /// Set once the singleton is destroyed and never cleared, so afterwards Instance returns null
    /// instead of creating a new updater object.
    /// </summary>
    private static bool _destroyed = false;
    private static UpdaterUpdate _Instance = null;
    /// <summary>
    /// Static so that only one helper component is attached, even if several UpdaterUpdate
    /// components get enabled.
    /// </summary>
    private static UpdaterFirstUpdate _FirstPassInstance = null;
    private const string _INSTANCE_GAME_OBJECT_NAME = "Updater";
    /// <summary>
    /// Both lists stay sorted by ascending Priority; a group whose RequiresUpdate and
    /// RequiresLateUpdate are both true sits in both.
    /// </summary>
    private List<IGroup> _GroupsUpdate = new List<IGroup>();
    private List<IGroup> _GroupsLateUpdate = new List<IGroup>();
    /// <summary>
    /// Pending requests; AddGroup and RemoveGroup cancel each other, so a group is never in both
    /// sets at once.
    /// </summary>
    private HashSet<IGroup> _GroupsToAdd = new HashSet<IGroup>();
    private HashSet<IGroup> _GroupsToRemove = new HashSet<IGroup>();
    /// <summary>
    /// Holds one shared GroupAll per element type, created on first request.
    /// </summary>
    private Dictionary<Type, IGroup> _DefaultGroups = new Dictionary<Type, IGroup>();

    //--------------------------------------------------------------------------------------------------------------------------------------------------------------

    #region GroupCreate
    public Updater.IGroup<TElementType> CreateGroupAll<TElementType>(int priority) where TElementType : Updater.IElement
    {
        // The returned group is not listed yet; it calls AddGroup itself when its first element
        // state is enabled.
        return new GroupAll<TElementType>(priority);
    }

    public Updater.IGroup<TElementType> CreateGroupLateUpdate<TElementType>(int priority) where TElementType : Updater.IElement
    {
        return new GroupLateUpdate<TElementType>(priority);
    }

    public Updater.IGroup<TElementType> CreateGroupUpdate<TElementType>(int priority) where TElementType : Updater.IElement
    {
        return new GroupUpdate<TElementType>(priority);
    }
    #endregion

    #region Instace
    public static UpdaterUpdate Instance
    {
        get
        {
            // Lazily creates the updater object; once _destroyed is set, this getter returns null.
            if (_Instance == null && !_destroyed)
            {
                GameObject updaterGameObject = new GameObject(_INSTANCE_GAME_OBJECT_NAME);
                // Keeps the updater alive across scene loads.
                DontDestroyOnLoad(updaterGameObject);
                // AddComponent runs OnEnable before _Instance is assigned here, and that OnEnable
                // attaches the helper component.
                _Instance = updaterGameObject.AddComponent<UpdaterUpdate>();
            }
            return _Instance;
        }
    }

    #endregion

    #region First Call
    private void OnEnable()
    {
        // The helper's two callbacks both route to the same apply step, so pending group and
        // element changes are applied whenever either one fires.
        if (_FirstPassInstance == null)
        {
            _FirstPassInstance = gameObject.AddComponent<UpdaterFirstUpdate>();
            _FirstPassInstance.UpdaterUpdateCallback += UpdateGroupsAndElementsState;
            _FirstPassInstance.UpdaterLateUpdateCallback += UpdateGroupsAndElementsState;
        }
    }

    #endregion

    #region Start
    private void Start()
    {
        // Any UpdaterUpdate other than the singleton removes itself in Start while playing.
        if (this != _Instance && Application.isPlaying == true)
        {
            Destroy(this);
        }
    }
    #endregion

    #region Update
    private void Update()
    {
        GroupsUpdate();
    }

    private void LateUpdate()
    {
        GroupsLateUpdate();
    }
    #endregion

    #region OnDestroy
    private void OnDestroy()
    {
        // Only the singleton unhooks and destroys the helper; stray copies destroyed in Start
        // leave it in place.
        if (this == _Instance)
        {
            if (_FirstPassInstance != null)
            {
                _FirstPassInstance.UpdaterUpdateCallback -= UpdateGroupsAndElementsState;
                _FirstPassInstance.UpdaterLateUpdateCallback -= UpdateGroupsAndElementsState;
                Destroy(_FirstPassInstance);
                _FirstPassInstance = null;
            }
            _destroyed = true;
        }
    }
    #endregion

    #region Groups
    private void AddGroup(IGroup group)
    {
        if (group == null)
        {
            return;
        }

        // A pending removal is cancelled instead of queueing an add, because the group is still in
        // the lists; repeated adds collapse in the set.
        if (_GroupsToRemove.Remove(group) == false)
        {
            _GroupsToAdd.Add(group);
        }
    }

    private void RemoveGroup(IGroup group)
    {
        if (group == null)
        {
            return;
        }

        // Mirrors AddGroup: when a pending add is cancelled, the group never reaches the lists.
        if (_GroupsToAdd.Remove(group) == false)
        {
            _GroupsToRemove.Add(group);
        }
    }

    private void UpdateGroupsAndElementsState()
    {
        // Element changes go first because a group that empties here calls RemoveGroup. The
        // AddAndRemoveGroups call below then drops that group in the same pass; with the order
        // reversed, it would stay listed until the next call.
        for (int teIdx = 0; teIdx < _GroupsUpdate.Count; teIdx++)
        {
            _GroupsUpdate[teIdx].UpdateElementsState();
        }
        for (int teIdx = 0; teIdx < _GroupsLateUpdate.Count; teIdx++)
        {
            _GroupsLateUpdate[teIdx].UpdateElementsState();
        }
        AddAndRemoveGroups();
    }

    private void GroupsUpdate()
    {
        for (int groupIdx = 0; groupIdx < _GroupsUpdate.Count; groupIdx++)
        {
            // Each group gets its own try, so one failing group does not stop the groups after it
            // in this frame.
            try
            {
                _GroupsUpdate[groupIdx].Update();
            }
            catch (Exception ex)
            {
                Debug.LogError(ex);
            }
        }
    }

    private void GroupsLateUpdate()
    {
        for (int groupIdx = 0; groupIdx < _GroupsLateUpdate.Count; groupIdx++)
        {
            try
            {
                _GroupsLateUpdate[groupIdx].LateUpdate();
            }
            catch (Exception ex)
            {
                Debug.LogError(ex);
            }
        }
    }

    private void AddAndRemoveGroups()
    {
        // With nothing queued, the sorted lists are left untouched.
        if (_GroupsToRemove.Count == 0 && _GroupsToAdd.Count == 0)
        {
            return;
        }

        // pozablokujme si kolekcie, aby nam nezdvojnasobili velkost pri iteracii
        int wantedCapacity = _GroupsUpdate.Count + _GroupsToAdd.Count;
        // Count plus every pending add is an upper bound, since not every pending group goes into
        // both lists. For example, 3 listed and 2 pending gives capacity 5, so the inserts below
        // allocate at most once.
        if (_GroupsUpdate.Capacity < wantedCapacity)
        {
            _GroupsUpdate.Capacity = wantedCapacity;
        }

        // pozablokujme si kolekcie, aby nam nezdvojnasobili velkost pri iteracii
        wantedCapacity = _GroupsLateUpdate.Count + _GroupsToAdd.Count;
        if (_GroupsLateUpdate.Capacity < wantedCapacity)
        {
            _GroupsLateUpdate.Capacity = wantedCapacity;
        }

        // remove
        foreach (var group in _GroupsToRemove)
        {
            // The Requires flags pick the same lists here as they do on add, so removal searches
            // exactly the lists the group was inserted into.
            if (group.RequiresUpdate == true)
            {
                GroupsRemove(_GroupsUpdate, group);
            }
            if (group.RequiresLateUpdate)
            {
                GroupsRemove(_GroupsLateUpdate, group);
            }
        }
        // Cleared after the loop rather than during it, because a HashSet cannot be modified while
        // it is being enumerated.
        _GroupsToRemove.Clear();

        // add
        foreach (var group in _GroupsToAdd)
        {
            if (group.RequiresUpdate == true)
            {
                GroupsAdd(_GroupsUpdate, group);
            }
            if (group.RequiresLateUpdate)
            {
                GroupsAdd(_GroupsLateUpdate, group);
            }
        }
        _GroupsToAdd.Clear();
    }

    private void GroupsAdd(List<IGroup> groups, IGroup group)
    {
        // Shortcut for an empty list; the search below would also return 0.
        if (groups.Count == 0)
        {
            groups.Add(group);
        }
        else
        {
            // The insert index lies just past the last group with an equal priority, so equal
            // priorities keep registration order. For example, inserting priority 5 into [0,5,5,9]
            // lands at index 3.
            groups.Insert(GroupsFindInsertIndex(groups, group.Priority), group);
        }
    }

    private void GroupsRemove(List<IGroup> groups, IGroup group)
    {
        if (0 < groups.Count)
        {
            // The binary search finds the first slot with an equal priority, and the scan then
            // walks that run comparing references. This relies on the group's Priority being the
            // same as when it was inserted.
            int startIdx = GroupsFindRemoveSearchStartIndex(groups, group.Priority);
            for (int groupIdx = startIdx; groupIdx < groups.Count; groupIdx++)
            {
                var otherGroup = groups[groupIdx];
                // The scan has passed the run of equal priorities, so the group is not in this
                // list and nothing is removed.
                if (group.Priority < otherGroup.Priority)
                {
                    return; // ak uz prechadzajuca je vacsia ako ta nase, tak sme neuspesne na konci a vyhadzujeme
                }
                if (object.ReferenceEquals(group, otherGroup) == true)
                {
                    groups.RemoveAt(groupIdx);
                    return;
                }
            }
        }
    }

    private int GroupsFindInsertIndex(List<IGroup> groups, int priority)
    {
        // Searching for priority + 1 finds the first strictly higher priority. At int.MaxValue the
        // unchecked addition wraps to int.MinValue and the result is 0.
        return FindFirstWithSameOrHigherPriority(groups, priority + 1);
    }

    private int GroupsFindRemoveSearchStartIndex(List<IGroup> groups, int priority)
    {
        return FindFirstWithSameOrHigherPriority(groups, priority);
    }

    private int FindFirstWithSameOrHigherPriority(List<IGroup> groups, int priority)
    {
        // Lower-bound binary search over the half-open range [min, max); it returns groups.Count
        // when every priority is lower and 0 for an empty list. Trace for priorities [1,3,3,7]
        // searching 3: middle 2 sets max to 2, middle 1 sets max to 1, middle 0 sets min to 1, so
        // the result is 1.
        int min = 0;
        int max = groups.Count;
        // Caps iterations at Count, which is well above the log2(Count) steps the halving needs.
        for (int breakProtection = 0; breakProtection < groups.Count; breakProtection++)
        {
            // middle stays below max, and max never exceeds Count, so the index is always valid.
            int middle = (max + min) / 2;
            int otherPriority = groups[middle].Priority;
            if (priority <= otherPriority)
            {
                max = middle;
            }
            else if (otherPriority < priority)
            {
                min = middle + 1;
            }
            if (max <= min)
            {
                break;
            }
        }
        return min;
    }
    #endregion

    #region DefaultGroups
    public Updater.IElementState<TElementType> DefaultGroupsCreateElementState<TElementType>(TElementType element) where TElementType : Updater.IElement
    {
        // ReSharper disable once CompareNonConstrainedGenericWithNull - Legacy reasons
        if (element == null)
        {
            // A null element returns here, before any default group is created.
            return null;
        }
        // Creates and caches the type's default group on first use.
        var group = GetDefaultGroupInternal<TElementType>();

        return group.CreateElementState(element);
    }

    public Updater.IGroup<TElementType> GetDefaultGroup<TElementType>() where TElementType : Updater.IElement
    {
        return GetDefaultGroupInternal<TElementType>();
    }

    private GroupAll<TElementType> GetDefaultGroupInternal<TElementType>() where TElementType : Updater.IElement
    {
        GroupAll<TElementType> group;

        if (TryGetDefaultGroup(out group) == false)
        {
            // Default groups are GroupAll at PRIORITY_DEFAULT, so their elements run in both
            // Update and LateUpdate.
            group = new GroupAll<TElementType>(Updater.PRIORITY_DEFAULT);
            _DefaultGroups.Add(typeof(TElementType), group);
        }

        return group;
    }

    private bool TryGetDefaultGroup<TElementType>(out GroupAll<TElementType> group) where TElementType : Updater.IElement
    {
        IGroup baseGroup;
        if (_DefaultGroups.TryGetValue(typeof(TElementType), out baseGroup) == true)
        {
            // Only GetDefaultGroupInternal stores entries, and it always stores a GroupAll<T>
            // under typeof(T), so this cast matches.
            group = baseGroup as GroupAll<TElementType>;
            return true;
        }
        group = null;
        return false;
    }
    #endregion
    //--------------------------------------------------------------------------------------------------------------------------------------------------------------

    #region Inner classes
    public abstract class Group<TElementType> : Updater.IGroup<TElementType>, IGroup where TElementType : Updater.IElement
    {
        //-------------------------------------------------------------
        public abstract bool IsEmpty { get; }
        /// <summary>
        /// Applies the queued element changes; the updater calls it from its apply step.
        /// </summary>
        public abstract void UpdateElementsState();

        //-------------------------------------------------------------
        protected abstract void AddElementState(UpdaterElementState element);
        /// <summary>
        /// AddElementState and RemoveElementState are reached only through
        /// UpdaterElementState.Enabled, and only when the value actually changes.
        /// </summary>
        protected abstract void RemoveElementState(UpdaterElementState element);

        //-------------------------------------------------------------
        public Group(int priority)
        {
            // Priority is fixed here, which keeps the sorted lists and the removal search
            // consistent.
            this.Priority = priority;
        }

        //-------------------------------------------------------------
        public virtual int Priority { get; private set; }
        /// <summary>
        /// The base returns false for both flags, so a group joins only the lists its subclass opts
        /// into.
        /// </summary>
        public virtual bool RequiresUpdate
        {
            get { return false; }
        }
        public virtual bool RequiresLateUpdate
        {
            get { return false; }
        }
        public virtual void Update()
        {
        }
        public virtual void LateUpdate()
        {
        }
        public Updater.IElementState<TElementType> CreateElementState(TElementType element)
        {
            // ReSharper disable once CompareNonConstrainedGenericWithNull - Legacy reasons
            if (element == null)
            {
                return null;
            }

            // The state starts disabled; the element is not queued until Enabled is set to true.
            return new UpdaterElementState(this, element);
        }

        //-------------------------------------------------------------
        protected class UpdaterElementState : Updater.IElementState<TElementType>
        {
            /// <summary>
            /// Public fields let GroupDefault's loops read enabled and skipUpdate directly, without
            /// the property.
            /// </summary>
            public bool enabled;
            public Group<TElementType> group;
            public TElementType element;
            /// <summary>
            /// Set when the state is queued for adding and cleared by a later UpdateElementsState,
            /// so a newly appended state is not updated right after it is applied.
            /// </summary>
            public bool skipUpdate;

            public UpdaterElementState(Group<TElementType> group, TElementType element)
            {
                this.enabled = false;
                this.group = group;
                this.element = element;
                this.skipUpdate = false;
            }

            public bool Enabled
            {
                get
                {
                    return enabled;
                }
                set
                {
                    // Only actual changes reach the group, so setting the same value twice queues
                    // nothing.
                    if (enabled != value)
                    {
                        enabled = value;
                        if (enabled == true)
                        {
                            if (group != null)
                            {
                                group.AddElementState(this);
                            }
                            else
                            {
                                // Without a group the flag reverts, so Enabled reads false.
                                enabled = false;
                            }
                        }
                        else
                        {
                            if (group != null)
                            {
                                group.RemoveElementState(this);
                            }
                        }
                    }
                }
            }

            public TElementType Element
            {
                get { return element; }
            }
            public Updater.IGroup<TElementType> Group
            {
                get { return group; }
            }
        }
    }

    /// <summary>
    /// Listed in both updater lists, so its elements get both UpdaterUpdate and UpdaterLateUpdate
    /// calls.
    /// </summary>
    public class GroupAll<TElementType> : GroupDefault<TElementType> where TElementType : Updater.IElement
    {
        public GroupAll(int priority) : base(priority)
        {
        }

        public override bool RequiresUpdate
        {
            get { return true; }
        }

        public override bool RequiresLateUpdate
        {
            get { return true; }
        }
    }

    public abstract class GroupDefault<TElementType> : Group<TElementType> where TElementType : Updater.IElement
    {
        /// <summary>
        /// Packed array: the first _elementStatesCount slots hold states and the rest are null. It
        /// starts at 4 slots and doubles as needed.
        /// </summary>
        private UpdaterElementState[] _ElementStates = new UpdaterElementState[ELEMENTS_STATE_START_SIZE];
        private int _elementStatesCount = 0;
        /// <summary>
        /// Pending adds and removals; AddElementState and RemoveElementState cancel each other, so
        /// the two sets never share a state.
        /// </summary>
        private HashSet<UpdaterElementState> _ElementStatesAdd = new HashSet<UpdaterElementState>();
        private HashSet<UpdaterElementState> _ElementStatesRemove = new HashSet<UpdaterElementState>();
        /// <summary>
        /// Tracks whether this group has asked the updater to list it, so AddGroup and RemoveGroup
        /// calls stay paired.
        /// </summary>
        private bool _addedToUpdater = false;

        private string _profileName = string.Empty;

        private const int ELEMENTS_STATE_START_SIZE = 4;
        private const int ELEMENTS_STATE_GROW_MULTIPLIER = 2;

        public GroupDefault(int priority = Updater.PRIORITY_DEFAULT) : base(priority)
        {
            this._profileName = typeof(TElementType).Name;
        }

        public override bool IsEmpty
        {
            // Pending adds count as content, so a group holding only queued states is not treated
            // as empty and stays registered.
            get { return _elementStatesCount == 0 && _ElementStatesAdd.Count == 0; }
        }

        public override void UpdateElementsState()
        {
            // Skip flags are cleared before the new states are appended, so states appended in
            // this call keep skipUpdate true until the following call.
            for (int teIdx = 0; teIdx < _elementStatesCount; ++teIdx)
            {
                var elementState = _ElementStates[teIdx];
                elementState.skipUpdate = false;
            }
            AddAndRemoveElements();

            // Once nothing remains, the array shrinks back to its start size and the group
            // deregisters, at most once.
            if (IsEmpty == true)
            {
                ArrayClearElementStates();
                if (_addedToUpdater == true)
                {
                    _addedToUpdater = false;
                    UpdaterUpdate.Instance.RemoveGroup(this);
                }
            }
        }

        public override void Update()
        {
            Updater.Time time;
            // Updater.Time is filled field by field, so it is a struct; the same snapshot is
            // passed to every element this frame.
            time.deltaTime = Time.deltaTime;
            time.unscaledDeltaTime = Time.unscaledDeltaTime;
            for (int teIdx = 0; teIdx < _elementStatesCount; ++teIdx)
            {
                var elementState = _ElementStates[teIdx];
                // Disabling only queues a removal, so a disabled state may still be in the array;
                // this enabled check stops its callbacks in the meantime.
                if (elementState.enabled == true && elementState.skipUpdate == false)
                {
                    // Each element gets its own try, so one throwing element does not stop the
                    // rest.
                    try
                    {
                        elementState.element.UpdaterUpdate(time);
                    }
                    catch (Exception ex)
                    {
                        Debug.LogError(ex);
                    }
                }
            }
        }

        public override void LateUpdate()
        {
            // Same loop as Update, but calling UpdaterLateUpdate.
            Updater.Time time;
            time.deltaTime = Time.deltaTime;
            time.unscaledDeltaTime = Time.unscaledDeltaTime;
            for (int teIdx = 0; teIdx < _elementStatesCount; ++teIdx)
            {
                var elementState = _ElementStates[teIdx];
                if (elementState.enabled == true && elementState.skipUpdate == false)
                {
                    try
                    {
                        elementState.element.UpdaterLateUpdate(time);
                    }
                    catch (Exception ex)
                    {
                        Debug.LogError(ex);
                    }
                }
            }
        }

        protected override void AddElementState(UpdaterElementState elementState)
        {
            if (elementState != null)
            {
                // Re-enabling a state whose removal is still pending just cancels that removal;
                // the state is still in the array and keeps its skipUpdate value.
                if (_ElementStatesRemove.Remove(elementState) == false)
                {
                    // Add returns false for a state that is already queued, so duplicates do
                    // nothing.
                    if (_ElementStatesAdd.Add(elementState) == true)
                    {
                        elementState.skipUpdate = true;
                        // The group registers itself when the first state is queued into an empty,
                        // unlisted group; later states find it already registered.
                        if (_addedToUpdater == false && _elementStatesCount == 0 && _ElementStatesAdd.Count == 1)
                        {
                            _addedToUpdater = true;
                            UpdaterUpdate.Instance.AddGroup(this);
                        }
                    }
                }
            }
        }

        protected override void RemoveElementState(UpdaterElementState elementState)
        {
            if (elementState != null)
            {
                // A pending add is cancelled here; if that leaves the group with nothing at all,
                // it deregisters at once.
                if (_ElementStatesAdd.Remove(elementState) == true)
                {
                    if (_addedToUpdater == true && _elementStatesCount == 0 && _ElementStatesAdd.Count == 0)
                    {
                        _addedToUpdater = false;
                        // do not remove when not added
                        UpdaterUpdate.Instance.RemoveGroup(this);
                    }
                }
                else
                {
                    // Otherwise the state is in the array, and its removal waits for
                    // UpdateElementsState, which also deregisters the group if the array empties.
                    if (_ElementStatesRemove.Add(elementState) == true)
                    {
                    }
                }
            }
        }

        private void AddAndRemoveElements()
        {
            // Both sets are cleared after they are applied, so each queued change takes effect
            // once.
            if (0 < _ElementStatesAdd.Count)
            {
                ArrayAddElementStates(_ElementStatesAdd);
                _ElementStatesAdd.Clear();
            }
            if (0 < _ElementStatesRemove.Count)
            {
                ArrayRemoveElementStates(_ElementStatesRemove);
                _ElementStatesRemove.Clear();
            }
        }
        #region ArrayOperations
        private void ArrayAddElementStates(HashSet<UpdaterElementState> elementStatesSet)
        {
            // The size doubles until everything fits: with 4 states in 4 slots plus 5 new ones the
            // target is 9, so the size goes 4, 8, 16.
            int targetTotalCount = _elementStatesCount + elementStatesSet.Count;
            int targetSize = _ElementStates.Length;
            if (targetSize < targetTotalCount)
            {
                do
                {
                    targetSize *= ELEMENTS_STATE_GROW_MULTIPLIER;
                }
                while (targetSize < targetTotalCount);

                ArrayGrowElementStates(targetSize);
            }
            // HashSet enumeration order is unspecified, so states added in one batch are not
            // appended in the order they were enabled.
            foreach (var elementState in elementStatesSet)
            {
                _ElementStates[_elementStatesCount] = elementState;
                _elementStatesCount++;
            }
        }

        private void ArrayRemoveElementStates(HashSet<UpdaterElementState> elementStatesSet)
        {
            int copyIdx = 0;
            // Finds the first state to remove; if no state in the array is in the set, nothing
            // changes.
            for (; copyIdx < _elementStatesCount && elementStatesSet.Contains(_ElementStates[copyIdx]) == false; copyIdx++) { }
            if (_elementStatesCount <= copyIdx)
            {
                return;
            }
            // In-place compaction that keeps order: copyIdx is the next write slot and skipIdx
            // scans past removed states. For [a,b,c,d] removing {b,d}, c moves into slot 1, the
            // tail is cleared and the count becomes 2.
            int skipIdx = copyIdx + 1;
            while (skipIdx < _elementStatesCount)
            {
                for (; skipIdx < _elementStatesCount && elementStatesSet.Contains(_ElementStates[skipIdx]) == true; skipIdx++) { }
                if (skipIdx < _elementStatesCount)
                {
                    _ElementStates[copyIdx] = _ElementStates[skipIdx];
                    copyIdx++;
                    skipIdx++;
                }
            }
            // Nulls the vacated tail so the array no longer references removed states.
            Array.Clear(_ElementStates, copyIdx, (_elementStatesCount - copyIdx));
            _elementStatesCount = copyIdx;
        }

        private void ArrayGrowElementStates(int size)
        {
            var newArray = new UpdaterElementState[size];
            // Copies the whole old array; size is always larger here, since this method is only
            // called to grow.
            Array.Copy(_ElementStates, newArray, _ElementStates.Length);
            _ElementStates = newArray;
        }

        private void ArrayClearElementStates()
        {
            // A fresh start-size array releases any large one left over from a peak.
            _ElementStates = new UpdaterElementState[ELEMENTS_STATE_START_SIZE];
            _elementStatesCount = 0;
        }
        #endregion
    }

    /// <summary>
    /// Listed only for LateUpdate, so its elements get only UpdaterLateUpdate calls.
    /// </summary>
    public class GroupLateUpdate<TElementType> : GroupDefault<TElementType> where TElementType : Updater.IElement
    {
        public GroupLateUpdate(int priority) : base(priority)
        {
        }

        public override bool RequiresLateUpdate
        {
            get { return true; }
        }
    }

    /// <summary>
    /// Listed only for Update, so its elements get only UpdaterUpdate calls.
    /// </summary>
    public class GroupUpdate<TElementType> : GroupDefault<TElementType> where TElementType : Updater.IElement
    {
        public GroupUpdate(int priority) : base(priority)
        {
        }

        public override bool RequiresUpdate
        {
            get { return true; }
        }
    }
    #endregion

    #region Other private classes
    /// <summary>
    /// Non-generic view that lets groups of different element types share the updater's lists.
    /// </summary>
    private interface IGroup
    {
        int Priority { get; }
        bool IsEmpty { get; }
        bool RequiresUpdate { get; }
        bool RequiresLateUpdate { get; }
        void UpdateElementsState();
        void Update();
        void LateUpdate();
    }
    #endregion
}
