/*
 * Provides a scene-wide manager component, found by tag and kept as a singleton. It tracks scene
 * elements by level and by registered criteria lists. For each level and each criteria it keeps
 * the member elements in lists sorted by instance ID, plus running totals of all and active
 * elements, so On, Partial, Off or Undefined states can be read without scanning. Elements push
 * their changes in: register from Awake, active-state changes from OnEnable and OnDisable,
 * unregister from OnDestroy. Every change sets a dirty flag, and LateUpdate turns those flags into
 * at most one event of each kind per frame. The manager also holds the file proxies, the saved
 * views and the events fired for saved-view changes.
 */
using System;
using System.Collections.Generic;
using Dalvorio;
using UnityEngine;
using UnityEngine.Events;

public class DalvorioSceneManager : MonoBehaviour
{
    /// <summary>
    /// Undefined means there are no elements to count, Off means none are active, On means all are
    /// active, and Partial is anything in between.
    /// </summary>
    public enum EnabledState
    {
        On,
        Partial,
        Off,
        Undefined
    }

    ///////////////////////////////////////////////////////////////////////////
    // singleton instance
    ///////////////////////////////////////////////////////////////////////////

    private const string OBJECT_TAG = "[M] DalvorioSceneManager";
    private static DalvorioSceneManager s_instance;
    /// <summary>
    /// Looked up lazily by tag and cached until the manager is destroyed. Unity's
    /// FindGameObjectWithTag throws if the tag isn't defined in the project's tag list.
    /// </summary>
    public static DalvorioSceneManager Instance
    {
        get
        {
            if (null == s_instance)
            {
                s_instance = FindInstanceWithTag();
            }
            return s_instance;
        }
    }

    private static DalvorioSceneManager FindInstanceWithTag()
    {
        GameObject instanceObject = GameObject.FindGameObjectWithTag(OBJECT_TAG);
        if (null == instanceObject)
        {
            return null;
        }
        return instanceObject.GetComponent<DalvorioSceneManager>();
    }

    private void Awake()
    {
        // A second manager destroys its whole GameObject and leaves the existing instance in
        // place.
        if (null != s_instance
            && this != s_instance)
        {
            Destroy(this.gameObject);
            return;
        }
        s_instance = this;

        // validate fields
        if (null == this.m_fileProxies
            || this.m_fileProxies.Count == 0)
        {
            DalvorioLogger.Warning("Dalvorio Scene Manager: FileProxies list is empty!", this);
        }

        // register all saved criteria
        for (int i = 0, c = this.m_savedCriteria.Count; i < c; ++i)
        {
            DalvorioSavedCriteria savedCriteria = this.m_savedCriteria[i];

            for (int j = 0, d = savedCriteria.SavedLists.Count; j < d; ++j)
            {
                DalvorioCriteriaList savedList = savedCriteria.SavedLists[j];
                // The saved path is used as the lookup name. Two lists with the same path both
                // stay tracked, but only the later one can be found by name.
                this.RegisterTrackedCriteria(savedList.m_savedPath, savedList);
            }
        }

        // register scene elements
        this.RegisterElementsInScene();
    }

    private void OnDestroy()
    {
        // Only clears the static reference when it points to this object, so a destroyed duplicate
        // doesn't reset the live singleton.
        if (s_instance == this)
        {
            s_instance = null;
        }
    }

    ///////////////////////////////////////////////////////////////////////////
    // track criteria
    ///////////////////////////////////////////////////////////////////////////

    public class TrackedCriteria
    {
        public class TrackedCriteriaComparer : IComparer<TrackedCriteria>
        {
            public int Compare(TrackedCriteria criteria1, TrackedCriteria criteria2)
            {
                // Orders by InstanceId. Since IDs only grow, each new criteria sorts after all
                // existing ones.
                return criteria1.InstanceId.CompareTo(criteria2.InstanceId);
            }
        }

        /// <summary>
        /// Static counter shared by all instances. Each construction takes the next value, so IDs
        /// are unique within a run.
        /// </summary>
        static private long s_instanceIdCounter = 0;
        static private TrackedCriteriaComparer s_comparer = new TrackedCriteriaComparer();

        public static TrackedCriteriaComparer Comparer
        {
            get
            {
                return s_comparer;
            }
        }

        private long m_instanceId;
        private DalvorioCriteriaList m_criteriaList;
        private List<DalvorioSceneElement> m_elements;
        /// <summary>
        /// Number of member elements currently active. Changed by RegisterAllElementsInScene and by
        /// the manager's active-state handler, not by RegisterElement.
        /// </summary>
        private long m_numActiveElements;

        public TrackedCriteria(DalvorioCriteriaList criteriaList)
        {
            this.m_instanceId = s_instanceIdCounter++;
            this.m_criteriaList = criteriaList;
            this.m_elements = new List<DalvorioSceneElement>();
            this.m_numActiveElements = 0;
        }

        public long InstanceId
        {
            get
            {
                return this.m_instanceId;
            }
        }

        public DalvorioCriteriaList CriteriaList
        {
            get
            {
                return this.m_criteriaList;
            }
        }

        public List<DalvorioSceneElement> Elements
        {
            get
            {
                return this.m_elements;
            }
        }

        public long NumActiveElements
        {
            get
            {
                return this.m_numActiveElements;
            }
            set
            {
                this.m_numActiveElements = value;
            }
        }

        public bool RegisterElement(DalvorioSceneElement trackedElement)
        {
            // Only elements that the criteria list matches are admitted. An element that doesn't
            // match, or is already present, returns false.
            if (!this.m_criteriaList.MatchElement(trackedElement.ElementInfo))
            {
                return false;
            }
            int index = this.m_elements.BinarySearch(trackedElement, DalvorioSceneElement.Comparer);
            if (index >= 0)
            {
                return false;
            }
            this.m_elements.Insert(~index, trackedElement);
            return true;
        }

        public bool UnregisterElement(DalvorioSceneElement trackedElement)
        {
            int index = this.m_elements.BinarySearch(trackedElement, DalvorioSceneElement.Comparer);
            if (index < 0)
            {
                return false;
            }
            this.m_elements.RemoveAt(index);
            return true;
        }

        /// <summary>
        /// Visits every element under each file proxy. For each element newly admitted it records
        /// the criteria on the element, adds to the manager's total, and counts the element as
        /// active if it already is. Needs the manager Instance to exist.
        /// </summary>
        public void RegisterAllElementsInScene()
        {
            DalvorioSceneManager sceneManager = DalvorioSceneManager.Instance;
            Action<GameObject, object> elementAction = (GameObject gameObj, object dataObj) =>
            {
                DalvorioSceneElement sceneElement = gameObj.GetComponent<DalvorioSceneElement>();
                if (null != sceneElement)
                {
                    if (this.RegisterElement(sceneElement))
                    {
                        sceneElement.AddTrackedCriteria(this);
                        ++sceneManager.m_totalElementsForAllCriteria;
                        if (sceneElement.IsActive)
                        {
                            ++this.m_numActiveElements;
                            ++sceneManager.m_activeElementsForAllCriteria;
                        }
                        sceneManager.m_criteriaStateChanged = true;
                    }
                }
            };

            List<DalvorioFileProxy> fileProxies = DalvorioSceneManager.Instance.FileProxies;
            for (int i = 0, c = fileProxies.Count; i < c; ++i)
            {
                DalvorioFileProxy proxy = fileProxies[i];
                DalvorioUtility.VisitElements(proxy.transform, false, DalvorioCriteriaList.MatchAnything, elementAction, null);
            }
        }

        /// <summary>
        /// Example: 4 elements with 1 active gives Partial; 4 with 4 active gives On; an empty list
        /// gives Undefined.
        /// </summary>
        public EnabledState GetEnabledState()
        {
            int totalElements = this.m_elements.Count;
            if (totalElements == 0)
            {
                return EnabledState.Undefined;
            }

            if (this.m_numActiveElements == 0)
            {
                return EnabledState.Off;
            }

            if (this.m_numActiveElements == totalElements)
            {
                return EnabledState.On;
            }

            return EnabledState.Partial;
        }
    }

    /// <summary>
    /// All tracked criteria, sorted by InstanceId. The name dictionary may point to only some of
    /// them.
    /// </summary>
    private List<TrackedCriteria> m_trackedCriteria = new List<TrackedCriteria>();
    private Dictionary<string, TrackedCriteria> m_trackedCriteriaByName = new Dictionary<string, TrackedCriteria>();
    private UnityEvent m_onCriteriaStateChanged = new UnityEvent();
    private long m_totalElementsForAllCriteria;
    private long m_activeElementsForAllCriteria;

    /// <summary>
    /// Returns a copy, so callers can't change the dictionary through it.
    /// </summary>
    public List<string> TrackedCriteriaNames
    {
        get
        {
            return new List<string>(this.m_trackedCriteriaByName.Keys);
        }
    }

    public List<TrackedCriteria> AllTrackedCriteria
    {
        get
        {
            return this.m_trackedCriteria;
        }
    }

    /// <summary>
    /// A null name leaves the criteria unnamed, reachable only through the returned reference or
    /// AllTrackedCriteria. A repeated name replaces the dictionary entry, but the earlier criteria
    /// stays in the list and keeps counting toward the totals.
    /// </summary>
    public TrackedCriteria RegisterTrackedCriteria(string name, DalvorioCriteriaList criteriaList)
    {
        TrackedCriteria trackedCriteria = new TrackedCriteria(criteriaList);

        if (null != name)
        {
            if (this.m_trackedCriteriaByName.ContainsKey(name))
            {
                DalvorioLogger.Warning("Warning: a tracked criteria set named \"" + name + "\" already exists! Overwriting.");
            }
            this.m_trackedCriteriaByName[name] = trackedCriteria;
        }

        // Each new criteria gets a fresh, larger ID, so this search misses and the insert appends
        // at the end.
        int index = this.m_trackedCriteria.BinarySearch(trackedCriteria, TrackedCriteria.Comparer);
        if (index < 0)
        {
            this.m_trackedCriteria.Insert(~index, trackedCriteria);
        }

        trackedCriteria.RegisterAllElementsInScene();

        return trackedCriteria;
    }

    public TrackedCriteria RegisterTrackedCriteria(DalvorioCriteriaList criteriaList)
    {
        return this.RegisterTrackedCriteria(null, criteriaList);
    }

    /// <summary>
    /// Returns null when no criteria has that name.
    /// </summary>
    public TrackedCriteria GetTrackedCriteria(string name)
    {
        TrackedCriteria trackedCriteria;
        try
        {
            trackedCriteria = this.m_trackedCriteriaByName[name];
        }
        catch (KeyNotFoundException)
        {
            trackedCriteria = null;
        }
        return trackedCriteria;
    }

    public void UnregisterTrackedCriteria(TrackedCriteria trackedCriteria)
    {
        int index = this.m_trackedCriteria.BinarySearch(trackedCriteria, TrackedCriteria.Comparer);
        if (index < 0)
        {
            return;
        }

        this.m_trackedCriteria.RemoveAt(index);
        // Enumerates a copy of the entries so they can be removed from the dictionary during the
        // loop. Every name mapped to this criteria is removed.
        foreach (KeyValuePair<string, TrackedCriteria> pair in new List<KeyValuePair<string, TrackedCriteria>>(this.m_trackedCriteriaByName))
        {
            if (pair.Value == trackedCriteria)
            {
                this.m_trackedCriteriaByName.Remove(pair.Key);
            }
        }
        // The criteria's elements are subtracted from the all-criteria totals, the back-reference
        // on each element is removed, and then the member list is emptied.
        this.m_totalElementsForAllCriteria -= trackedCriteria.Elements.Count;
        for (int i = 0, c = trackedCriteria.Elements.Count; i < c; ++i)
        {
            DalvorioSceneElement element = trackedCriteria.Elements[i];
            element.RemoveTrackedCriteria(trackedCriteria);
            if (element.IsActive)
            {
                --this.m_activeElementsForAllCriteria;
            }
        }
        trackedCriteria.Elements.Clear();

        this.m_criteriaStateChanged = true;
    }

    ///////////////////////////////////////////////////////////////////////////
    // track levels
    ///////////////////////////////////////////////////////////////////////////

    private Dictionary<string, long> m_activeElementsPerLevel = new Dictionary<string, long>();
    /// <summary>
    /// Maps level name to its elements, sorted by instance ID. Active counts per level are kept
    /// separately in m_activeElementsPerLevel.
    /// </summary>
    private Dictionary<string, List<DalvorioSceneElement>> m_trackedLevelsByName = new Dictionary<string, List<DalvorioSceneElement>>();
    private UnityEvent m_onLevelStateChanged = new UnityEvent();
    private long m_totalElementsForAllLevels;
    private long m_activeElementsForAllLevels;

    /// <summary>
    /// An element is added to its level only when its info supports the Level criteria type, and
    /// then offered to every tracked criteria. Active counts are not changed here; they change only
    /// through OnElementActiveStateChanged and RegisterAllElementsInScene.
    /// </summary>
    public void RegisterElement(DalvorioSceneElement trackedElement)
    {
        IDalvorioElementInfo elementInfo = trackedElement.ElementInfo;

        // track by level
        if (elementInfo.SupportsCriteriaType(DalvorioCriteria.CriteriaType.Level))
        {
            this.RegisterElementForLevel(trackedElement, elementInfo.Level);
        }

        // track by named criteria
        for (int i = 0, c = this.m_trackedCriteria.Count; i < c; ++i)
        {
            if (this.m_trackedCriteria[i].RegisterElement(trackedElement))
            {
                trackedElement.AddTrackedCriteria(this.m_trackedCriteria[i]);
                ++this.m_totalElementsForAllCriteria;
                this.m_criteriaStateChanged = true;
            }
        }
    }

    /// <summary>
    /// Active counts are not decremented here, so they stay as last reported by the element's
    /// OnDisable.
    /// </summary>
    public void UnregisterElement(DalvorioSceneElement trackedElement)
    {
        IDalvorioElementInfo elementInfo = trackedElement.ElementInfo;

        // track by level
        if (elementInfo.SupportsCriteriaType(DalvorioCriteria.CriteriaType.Level))
        {
            this.UnregisterElementForLevel(trackedElement, elementInfo.Level);
        }

        // track by named criteria
        for (int i = trackedElement.TrackedCriteria.Count - 1; i >= 0; --i)
        {
            if (trackedElement.TrackedCriteria[i].UnregisterElement(trackedElement))
            {
                trackedElement.RemoveTrackedCriteriaAt(i);
                --this.m_totalElementsForAllCriteria;
                this.m_criteriaStateChanged = true;
            }
        }
    }

    /// <summary>
    /// Applies +1 or -1 to the level counter and to each criteria the element belongs to, based on
    /// the element's current IsActive.
    /// </summary>
    public void OnElementActiveStateChanged(DalvorioSceneElement trackedElement)
    {
        IDalvorioElementInfo elementInfo = trackedElement.ElementInfo;
        bool isActive = trackedElement.IsActive;

        // track by level
        if (elementInfo.SupportsCriteriaType(DalvorioCriteria.CriteriaType.Level))
        {
            this.OnElementActiveStateChangedForLevel(elementInfo.Level, isActive);
        }

        // track by named criteria
        for (int i = 0, c = trackedElement.TrackedCriteria.Count; i < c; ++i)
        {
            this.OnElementActiveStateChangedForCriteria(trackedElement.TrackedCriteria[i], isActive);
        }
    }

    /// <summary>
    /// A null or empty name gives Off. An unknown level, or one with no elements, gives Undefined.
    /// A level with elements but no active count gives Off. Example: 3 elements with 3 active gives
    /// On, with 2 active gives Partial.
    /// </summary>
    public EnabledState GetLevelState(string levelName)
    {
        if (string.IsNullOrEmpty(levelName))
        {
            return EnabledState.Off;
        }

        if (!this.m_trackedLevelsByName.ContainsKey(levelName))
        {
            return EnabledState.Undefined;
        }
        long totalElements = this.m_trackedLevelsByName[levelName].Count;
        if (totalElements == 0)
        {
            return EnabledState.Undefined;
        }

        if (!this.m_activeElementsPerLevel.ContainsKey(levelName))
        {
            return EnabledState.Off;
        }
        long activeElements = this.m_activeElementsPerLevel[levelName];
        if (activeElements == 0)
        {
            return EnabledState.Off;
        }
        if (activeElements == totalElements)
        {
            return EnabledState.On;
        }

        return EnabledState.Partial;
    }

    /// <summary>
    /// Same mapping as GetLevelState, applied to the running totals across all levels.
    /// </summary>
    public EnabledState GetAllLevelsState()
    {
        if (this.m_totalElementsForAllLevels == 0)
        {
            return EnabledState.Undefined;
        }
        if (this.m_activeElementsForAllLevels == 0)
        {
            return EnabledState.Off;
        }
        if (this.m_totalElementsForAllLevels == this.m_activeElementsForAllLevels)
        {
            return EnabledState.On;
        }
        return EnabledState.Partial;
    }

    /// <summary>
    /// Same mapping, applied to the totals summed over all tracked criteria. An element in two
    /// criteria counts twice.
    /// </summary>
    public EnabledState GetAllTrackedCriteriaState()
    {
        if (this.m_totalElementsForAllCriteria == 0)
        {
            return EnabledState.Undefined;
        }
        if (this.m_activeElementsForAllCriteria == 0)
        {
            return EnabledState.Off;
        }
        if (this.m_totalElementsForAllCriteria == this.m_activeElementsForAllCriteria)
        {
            return EnabledState.On;
        }
        return EnabledState.Partial;
    }

    public List<DalvorioSceneElement> GetElementsForLevel(string levelName)
    {
        return this.GetElementsForLevel(levelName, false);
    }

    /// <summary>
    /// With createIfNotFound true, a missing level gets a new empty list stored under its name.
    /// With it false, the result is null.
    /// </summary>
    private List<DalvorioSceneElement> GetElementsForLevel(string levelName, bool createIfNotFound)
    {
        List<DalvorioSceneElement> elements;
        try
        {
            elements = this.m_trackedLevelsByName[levelName];
        }
        catch (KeyNotFoundException)
        {
            if (!createIfNotFound)
            {
                return null;
            }

            elements = new List<DalvorioSceneElement>();
            this.m_trackedLevelsByName[levelName] = elements;
        }
        return elements;
    }

    private void RegisterElementForLevel(DalvorioSceneElement trackedElement, string levelName)
    {
        // Creates the level list on first use and skips elements already in it, so registering
        // twice doesn't change the totals.
        List<DalvorioSceneElement> elements = this.GetElementsForLevel(levelName, true);
        int index = elements.BinarySearch(trackedElement, DalvorioSceneElement.Comparer);
        if (index >= 0)
        {
            return;
        }
        elements.Insert(~index, trackedElement);
        ++this.m_totalElementsForAllLevels;
        this.m_levelStateChanged = true;
    }

    private void UnregisterElementForLevel(DalvorioSceneElement trackedElement, string levelName)
    {
        // A level that was never registered is left missing rather than created.
        List<DalvorioSceneElement> elements = this.GetElementsForLevel(levelName, false);
        if (null == elements)
        {
            return;
        }
        int index = elements.BinarySearch(trackedElement, DalvorioSceneElement.Comparer);
        if (index < 0)
        {
            return;
        }
        elements.RemoveAt(index);
        --this.m_totalElementsForAllLevels;
        this.m_levelStateChanged = true;
    }

    private void OnElementActiveStateChangedForLevel(string levelName, bool isActive)
    {
        // A level with no entry starts at 0. For example, a disable reported before any enable
        // stores -1 for that level.
        long activeElements;
        try
        {
            activeElements = this.m_activeElementsPerLevel[levelName];
        }
        catch (KeyNotFoundException)
        {
            activeElements = 0;
        }

        if (isActive)
        {
            this.m_activeElementsPerLevel[levelName] = activeElements + 1;
            ++this.m_activeElementsForAllLevels;
        }
        else
        {
            this.m_activeElementsPerLevel[levelName] = activeElements - 1;
            --this.m_activeElementsForAllLevels;
        }
        this.m_levelStateChanged = true;
    }

    /// <summary>
    /// Adjusts both the criteria's own count and the all-criteria total, by the same +1 or -1.
    /// </summary>
    private void OnElementActiveStateChangedForCriteria(TrackedCriteria trackedCriteria, bool isActive)
    {
        long activeElements = trackedCriteria.NumActiveElements;
        if (isActive)
        {
            trackedCriteria.NumActiveElements = activeElements + 1;
            ++this.m_activeElementsForAllCriteria;
        }
        else
        {
            trackedCriteria.NumActiveElements = activeElements - 1;
            --this.m_activeElementsForAllCriteria;
        }
        this.m_criteriaStateChanged = true;
    }

    ///////////////////////////////////////////////////////////////////////////
    // manage scene objects
    ///////////////////////////////////////////////////////////////////////////

    [Tooltip("Dalvorio File Proxies in the scene")]
    public List<DalvorioFileProxy> m_fileProxies;

    [Tooltip("Transforms that represent notable locations in the scene")]
    public List<Transform> m_savedViews;

    [Tooltip("Criteria added here will be automatically tracked and accessible by name")]
    public List<DalvorioSavedCriteria> m_savedCriteria;

    public List<DalvorioFileProxy> FileProxies
    {
        get
        {
            return this.m_fileProxies;
        }
    }

    public List<Transform> SavedViews
    {
        get
        {
            return this.m_savedViews;
        }
    }

    /// <summary>
    /// Registers every element under each file proxy. Does nothing when the proxy list is null or
    /// empty.
    /// </summary>
    private void RegisterElementsInScene()
    {
        if (null == this.m_fileProxies
            || this.m_fileProxies.Count == 0)
        {
            return;
        }

        Action<GameObject, object> elementAction = (GameObject gameObj, object dataObj) =>
        {
            DalvorioSceneElement sceneElement = gameObj.GetComponent<DalvorioSceneElement>();
            if (null != sceneElement)
            {
                this.RegisterElement(sceneElement);
            }
        };

        for (int i = 0, c = this.m_fileProxies.Count; i < c; ++i)
        {
            DalvorioFileProxy proxy = this.m_fileProxies[i];
            DalvorioUtility.VisitElements(proxy.transform, false, DalvorioCriteriaList.MatchAnything, elementAction, null);
        }
    }

    ///////////////////////////////////////////////////////////////////////////
    // level getters
    ///////////////////////////////////////////////////////////////////////////

    public List<string> Levels
    {
        get
        {
            return this.GetLevels();
        }
    }

    private List<string> m_levels;

    /// <summary>
    /// Built once on first use and cached. Levels added to proxies later are not included.
    /// Duplicates across proxies are merged, and the result is sorted ignoring case under the
    /// current culture.
    /// </summary>
    private List<string> GetLevels()
    {
        if (null != this.m_levels)
        {
            return this.m_levels;
        }

        this.m_levels = new List<string>();

        for (int f = 0, ef = this.m_fileProxies.Count; f < ef; ++f)
        {
            DalvorioFileProxy fileProxy = this.m_fileProxies[f];
            List<string> fileProxyLevels = fileProxy.m_levels;
            for (int l = 0, el = fileProxyLevels.Count; l < el; ++l)
            {
                if (!this.m_levels.Contains(fileProxyLevels[l]))
                {
                    this.m_levels.Add(fileProxyLevels[l]);
                }
            }
        }

        this.m_levels.Sort(StringComparer.CurrentCultureIgnoreCase);

        return this.m_levels;
    }

    ///////////////////////////////////////////////////////////////////////////
    // saved views
    ///////////////////////////////////////////////////////////////////////////

    private Transform m_lastSavedView;
    public Transform LastSavedView
    {
        get
        {
            return this.m_lastSavedView;
        }
    }

    private UnityEvent m_onSavedViewChanged = new UnityEvent();
    private UnityEvent m_onSavedViewCameraReset = new UnityEvent();

    /// <summary>
    /// Only records the view and fires OnSavedViewChanged. Listeners do the actual moving.
    /// </summary>
    public void MoveToSavedView(Transform savedView)
    {
        this.m_lastSavedView = savedView;
        this.m_onSavedViewChanged.Invoke();
    }

    public void ResetSavedViewCamera()
    {
        this.m_onSavedViewCameraReset.Invoke();
    }


    ///////////////////////////////////////////////////////////////////////////
    // messages called by Unity
    ///////////////////////////////////////////////////////////////////////////

    public UnityEvent OnLevelStateChanged
    {
        get
        {
            return this.m_onLevelStateChanged;
        }
    }

    public UnityEvent OnCriteriaStateChanged
    {
        get
        {
            return this.m_onCriteriaStateChanged;
        }
    }

    public UnityEvent OnSavedViewChanged
    {
        get
        {
            return this.m_onSavedViewChanged;
        }
    }

    public UnityEvent OnSavedViewCameraReset
    {
        get
        {
            return this.m_onSavedViewCameraReset;
        }
    }

    /// <summary>
    /// Dirty flags set by the registration and active-state code and read in LateUpdate, so many
    /// changes in one frame produce a single event.
    /// </summary>
    private bool m_levelStateChanged;
    private bool m_criteriaStateChanged;

    /// <summary>
    /// Both flags are cleared after the invokes, so a change made by a listener during Invoke is
    /// cleared too and does not raise another event.
    /// </summary>
    private void LateUpdate()
    {
        if (this.m_levelStateChanged)
        {
            this.m_onLevelStateChanged.Invoke();
        }
        if (this.m_criteriaStateChanged)
        {
            this.m_onCriteriaStateChanged.Invoke();
        }
        this.m_levelStateChanged = false;
        this.m_criteriaStateChanged = false;
    }
}
