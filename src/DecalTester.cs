/*
 * On each left mouse release, casts a ray from the main camera onto the Terrain layer and spawns a
 * randomly chosen explosion decal, 30 units wide, at the hit point.
 */
using System.Collections.Generic;
using UnityEngine;

public class DecalTester : MonoBehaviour 
{
	public LayerMask raycastMask;

    [SerializeField]
    [Tooltip("Decal created under the building when it is destroyed.")]
    private List<GameObject> _ExplosionDecalPrefab = new List<GameObject>();

    public List<GameObject> ExplosionDecalPrefab { get { return _ExplosionDecalPrefab; } }

    private float CastRadius = 30.0f;

	// Use this for initialization
	void Start () 
	{
		
	}
	 
	// Update is called once per frame
	void Update () 
	{
		if (Input.GetMouseButtonUp(0))
		{
			Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);

			RaycastHit hit;

			// The serialized mask is replaced with the Terrain layer on every click.
			raycastMask = 1 << LayerMask.NameToLayer("Terrain");

			if (Physics.Raycast(ray, out hit, 1000f, raycastMask))
			{
                Vector3 groundPoint = hit.point;

                // The hit point itself is the origin, so Spawn's 10-unit height check compares it
                // with the ground beneath it.
                DecalSpawner.Spawn(_ExplosionDecalPrefab[UnityEngine.Random.Range(0, _ExplosionDecalPrefab.Count)], groundPoint, CastRadius, 10);
			}
		}
	}
}
