/*
 * Shows and hides vegetation objects by camera visibility, using a Unity CullingGroup. Start takes
 * this object's first child as the folder, gives each of its children a bounding sphere,
 * deactivates them all and turns off the terrain's own tree and foliage drawing. Visibility events
 * activate an object at once but only queue its deactivation. Update applies at most one queued
 * deactivation per frame, after rechecking visibility. OnDestroy disposes the culling group and
 * reactivates the objects and their direct children. VegetationGroupData collects transform
 * matrices grouped by material, then by mesh.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class VegetationManager : MonoBehaviour
{
    private CullingGroup cullingGroup;
    private GameObject vegetationFolder;
    public VegetationGroupData[] vegetationGroups;

    private BoundingSphere[] spheres = new BoundingSphere[1];
    private GameObject[] groups = new GameObject[1];

    private Queue<int> hideQueue = new Queue<int>();

    public float cullingSphereRadius = 500;
    public int reduce = 1;

    public string materialSourcePath = "Assets/Materials/Environment/Vegetation";
    public string materialTargetPath = "Assets/Materials/Environment/Vegetation/AutoCreated";
    public string vegetationPrefabsPath = "Assets/Prefabs/Environment/Vegetation";

    void Start()
    {
        // Without children, Start returns before any culling group exists; Update only uses
        // cullingGroup when hideQueue has entries, which then never happens.
        if (gameObject.transform.childCount > 0)
        {
            vegetationFolder = gameObject.transform.GetChild(0).gameObject;
        }

        if (vegetationFolder == null)
        { return; }

        CreateCullingGroup();

        GetComponent<Terrain>().drawTreesAndFoliage = false;
        // The Terrain is on this same GameObject, so its first child is the vegetation folder,
        // which is activated here.
        if (GetComponent<Terrain>().transform.childCount > 0)
        {
            GetComponent<Terrain>().transform.GetChild(0).gameObject.SetActive(true);
        }
    }

    private void OnDestroy()
    {
        if(cullingGroup != null)
        {
            cullingGroup.Dispose();
            cullingGroup = null;
        }

        if (vegetationFolder != null)
        {
            RestoreTerrainTrees();
            vegetationFolder = null;
        }
    }

    void Update()
    {
        if (hideQueue.Count > 0)
        {
            // One deactivation per frame spreads the SetActive cost; an object that became visible
            // again after being queued stays active.
            int index = hideQueue.Dequeue();
            if (!cullingGroup.IsVisible(index))
            {
                groups[index].SetActive(false);
            }
        }
    }

    public void CreateCullingGroup()
    {
        cullingGroup = new CullingGroup();
        // Camera.main is read once here, so a later change of main camera is not followed.
        cullingGroup.targetCamera = Camera.main;

        spheres = new BoundingSphere[vegetationFolder.transform.childCount];
        groups = new GameObject[vegetationFolder.transform.childCount];
        for (int i = 0; i < vegetationFolder.transform.childCount; i++)
        {
            Transform t = vegetationFolder.transform.GetChild(i);

            // Sphere centres are taken once from the children's positions, and every sphere uses
            // the same radius.
            spheres[i] = new BoundingSphere(t.position, cullingSphereRadius);

            groups[i] = t.gameObject;
            // Objects stay inactive until a hasBecomeVisible event activates them.
            groups[i].SetActive(false); 
        }

        cullingGroup.SetBoundingSpheres(spheres);
        cullingGroup.SetBoundingSphereCount(spheres.Length);

        Debug.LogFormat("Vegetation Groups created {0}!", spheres.Length);

        cullingGroup.onStateChanged = StateChangedMethod;
    }

    void StateChangedMethod(CullingGroupEvent evt)
    {
        if (evt.hasBecomeVisible)
        {
            groups[evt.index].SetActive(true);
        }
        if (evt.hasBecomeInvisible)
        {
            // Hiding is deferred to Update rather than done inside the callback.
            hideQueue.Enqueue(evt.index);
        }
    }

    private void OnDrawGizmos()
    {
        
    }

    private void RestoreTerrainTrees()
    {
        if (vegetationFolder != null)
        {
            Transform bush, group;

            // Reactivates each folder child and its direct children, but not deeper descendants.
            for (int i = 0; i < vegetationFolder.transform.childCount; i++)
            {
                group = vegetationFolder.transform.GetChild(i);
                if (!group.gameObject.activeSelf)
                {
                    group.gameObject.SetActive(true);
                }

                for(int j = 0; j < group.childCount; j++)
                {
                    bush = group.GetChild(j);

                    if (!bush.gameObject.activeSelf)
                    {
                        bush.gameObject.SetActive(true);
                    }
                }            
            }
        }
    }
}

public class VegetationObjectData
{
    public List<Matrix4x4> objectMatricesList = new List<Matrix4x4>();
}

[Serializable]
public class VegetationGroupData
{
    public Dictionary<Material, Dictionary<Mesh, VegetationObjectData>> groupDataDict = new Dictionary<Material, Dictionary<Mesh, VegetationObjectData>>();

    public Vector3 position;

    ///<summary>
    /// Constructor.
    /// </summary>
    public VegetationGroupData(Vector3 pos)
    {
        position = pos;
    }

    ///<summary>
    /// Adding the mesh with shared material and transform matrix, to the group.
    /// </summary>
	public void Add(Mesh msh, Material mat, Matrix4x4 mtx)
    {
        // Entries without a mesh or a material are logged and dropped.
        if (msh == null || mat == null)
        {
            Debug.LogError("Unable to add instanced item!");
            return;
        }

        // The field is public, so it may have been replaced with null.
        if (groupDataDict == null)
        {
            groupDataDict = new Dictionary<Material, Dictionary<Mesh, VegetationObjectData>>();
        }

        // Two-level lookup: adding the same material and mesh twice appends the second matrix to
        // the same list.
        if (groupDataDict.ContainsKey(mat))
        {
            if (groupDataDict[mat].ContainsKey(msh))
            {
                groupDataDict[mat][msh].objectMatricesList.Add(mtx);
            }
            else
            {
                VegetationObjectData newObject = new VegetationObjectData();
                newObject.objectMatricesList.Add(mtx);
                groupDataDict[mat].Add(msh, newObject);
            }
        }
        else
        {
            Dictionary<Mesh, VegetationObjectData> newMeshDic = new Dictionary<Mesh, VegetationObjectData>();
            VegetationObjectData newObject = new VegetationObjectData();
            newObject.objectMatricesList.Add(mtx);
            newMeshDic.Add(msh, newObject);
            groupDataDict.Add(mat, newMeshDic);
        }
    }
}
