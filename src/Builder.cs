/*
 * Fills a gridItems by gridItems square of prefab copies around the origin when the scene starts,
 * and gives each copy a random yaw.
 */
using UnityEngine;

public class Builder : MonoBehaviour 
{
    public GameObject prefab;

    float startX, startZ;
    public int gridItems = 15;
    float spacing = 20.0f;
    Vector3 position = Vector3.zero;

    void Start()
    {
        // Spacing is the prefab's larger horizontal bound, taken from its skinned mesh or else
        // from its plain mesh.
        var renderer = prefab.GetComponentInChildren<SkinnedMeshRenderer>();

        if(renderer != null)
            spacing = Mathf.Max(renderer.bounds.size.x, renderer.bounds.size.z);
        else
        {
            var renderer2 = prefab.GetComponentInChildren<MeshRenderer>();
            spacing = Mathf.Max(renderer2.bounds.size.x, renderer2.bounds.size.z);
        }

        // With 15 items and spacing 20, startX is -150, so the columns run from -150 to 130.
        startX = position.x - gridItems * 0.5f * spacing;
        startZ = position.z - gridItems * 0.5f * spacing;

        for(int i = 0; i < gridItems; i++ )
        {
            position.x = startX + i * spacing;

            for(int j = 0; j < gridItems; j++)
            {
                position.z = startZ + j * spacing;
                Instantiate(prefab, position, Quaternion.Euler(0.0f, Random.Range(0.0f, 180.0f), 0.0f));
            }
        }
    }

    void Update()
    {
    }   
}
