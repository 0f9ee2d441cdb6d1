/*
 * Defines containers that pair a launcher and its ray info with a 3D or 2D raycast hit, and a
 * serializable single-layer selector that exposes a bit mask. It also defines a component that
 * destroys or disables its GameObject once its particle system has no live particles, and a
 * MonoBehaviour that exercises enums, fields, properties, loops, branches and switches. The types
 * do not call one another. In the last class, Update runs every frame and logs ten times. Its
 * branches all lead to an empty DoSomething, and ChangeAttackType sets the value its switches
 * read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

#pragma warning disable 0414 // Suppress "assigned but its value is never used"

#region Class level tests

/// <summary>
/// Holds one 3D hit: the launcher that cast the ray, that ray's info and the RaycastHit it
/// produced.
/// </summary>
public class ArcReactorHitInfo
{
    public ArcReactor_Launcher launcher;
    public ArcReactor_Launcher.RayInfo rayInfo;
    public RaycastHit raycastHit;
}

/// <summary>
/// The 2D counterpart, carrying a RaycastHit2D instead.
/// </summary>
public class ArcReactorHitInfo2D
{
    public ArcReactor_Launcher2D launcher;
    public ArcReactor_Launcher2D.RayInfo rayInfo;
    public RaycastHit2D raycastHit;
}

/// <summary>
/// The prefab set only accept a single layer, so this is to disallow multi-select in the inspector
/// </summary>
[Serializable]
public class ArcReactorSingleLayer
{
    [SerializeField]
    private int m_LayerIndex = 0;

    public int LayerIndex
    {
        get { return m_LayerIndex; }
    }

    /// <summary>
    /// Only indices 1 through 31 are stored; anything else leaves the previous index. Set(5) stores
    /// 5, while Set(0) or Set(32) changes nothing, so the default 0 cannot be set back once
    /// replaced.
    /// </summary>
    public void Set(int _layerIndex)
    {
        if (_layerIndex > 0 && _layerIndex < 32)
        {
            m_LayerIndex = _layerIndex;
        }
    }

    /// <summary>
    /// Shifts 1 left by the index to give a single-bit layer mask: index 5 gives 32, and the
    /// default index 0 gives 1.
    /// </summary>
    public int Mask
    {
        get { return (1 << m_LayerIndex); }
    }
}

public class ArcReactor_EmitterDestructor : MonoBehaviour
{
    public ParticleSystem partSystem;

    public bool onlyDisable;

    void Update()
    {
        // The check looks only at the current count, so a system that has not emitted yet also
        // counts as finished.
        if (partSystem.particleCount == 0)
        {
            if (onlyDisable)
            {
                //only disable afer the particles all die.
                gameObject.SetActive(false);
                // Clearing enabled keeps this component from resuming its check if the GameObject
                // is reactivated later.
                enabled = false;
            }
            else
            {
                // Removes the whole GameObject, not just the particle system.
                Destroy(gameObject);
            }
        }
    }
}

public class CodingStajl : MonoBehaviour
{
    /// <summary>
    /// Each value is a separate bit so dockings combine, e.g. Top | Left = 9.
    /// </summary>
    [Flags]
    public enum EDockings
    {
        None = 0,
        Top = 1 << 0,
        Right = 1 << 1,
        Bottom = 1 << 2,
        Left = 1 << 3,
    }

    public enum EAttackType
    {
        Damage,
        Bullet
    }

    /// <summary>
    /// Same members as EAttackType but stored as a long.
    /// </summary>
    enum EAttackTypeX : long
    {
        Damage,
        Bullet
    }

    private const string ANIM_FIRING_NAME = "firing";
    public static string yourName;
    public int numberOfThings = 0;
    public float timeDelta;
    public double balanceRatio = 0.9;

    private int _f = 1;
    public float change = 1.5f;

    public int numOfGrps = 6;

    public int countUIElements;
    public int userID;
    public ParticleSystem temp;
    public bool valid;

    private const int MAX_ENEMIES = 6;

    private bool _isDead;

    private float _numberOfTipsons = 1.5f;

    private List<Mesh> _CollisionMeshList = new List<Mesh>();

    private Queue<int> _CrossroadIDsQueue = new Queue<int>();
    private Dictionary<string, int> _SoundEffectsDictionary = new Dictionary<string, int>();
    private EAttackType AttackType;
    private Renderer RenderPool;
    private MeshCollider UIMeshCollider;
    private Renderer _Lod0;

    public KeyCode forwardButton = KeyCode.W;

    public UnityEngine.MeshFilter SomethingMesh { get; private set; }

    #region Properties
    public event Action<IEnumerable> OnBecameVisible;

    public Renderer Lod0
    {
        get { return _Lod0; }
    }

    public bool IsEssential
    {
        get { return _isDead; }

        set { _isDead = value; }
    }
    #endregion

    #region UnityMessages
    void Awake()
    {
    }

    void OnEnable()
    {

    }

    void Start()
    {

    }

    void Update()
    {
        //LOOPING

        int i = 0;

        // i lives outside the loop, so it still holds 10 when the later loop picks it up.
        for (; i < 10; ++i)
        {
            Debug.Log("Watever");
        }

        int j;

        for (j = 0; j < 100; j++)
        {

        }

        bool conditionCheck = true;

        if (conditionCheck)
        {
            DoSomething();
        }

        if (conditionCheck)
        {
            DoSomething();
            DoSomething();
            DoSomething();
        }

        if (conditionCheck)
        {
            DoSomething();
        }
        else
        {
            DoSomething();
        }

        if (conditionCheck)
        {
            DoSomething();
        }
        else if (conditionCheck)
        {
            DoSomething();
        }
        else if (conditionCheck)
        {
            DoSomething();
        }
        else if (conditionCheck)
        {
            DoSomething();
        }
        else
        {
            DoSomething();
        }

        // Only Bullet has a case; Damage matches nothing and does nothing here.
        switch (AttackType)
        {
            case EAttackType.Bullet:
                DoSomething();
                break;
        }

        switch (AttackType)
        {
            case EAttackType.Bullet:
                DoSomething();
                break;
            case EAttackType.Damage:
                DoSomething();
                break;
        }

        // Resumes from i = 10, so DoSomething runs 90 times.
        for (; i < 100; i++)
            DoSomething();

        int first = 1;
        int second = 1;
        int third = 1;
        int fourth = 1;
        int divisor = 1;
        // (1 + 1) * (1 + 1) / 1 = 4, using integer division.
        int result = (first + second) * (third + fourth) / divisor;

        if ((numberOfThings < 24 || numberOfThings > 2) && numberOfThings < 60) { }
    }

    public void InternalUpdate()
    {
    }

    void OnDisable()
    {

    }

    void OnDestroy()
    {

    }

    protected void OnBecameVisible_Handler()
    {
    }

    #endregion

    #region OwnMethods
    private void DoSomething()
    {
    }

    /// <summary>
    /// Stores the type the Update switches read, so the new branch is taken from the next frame on.
    /// </summary>
    public void ChangeAttackType(EAttackType NewAttackType)
    {
        AttackType = NewAttackType;
    }

    #endregion
}
#endregion
