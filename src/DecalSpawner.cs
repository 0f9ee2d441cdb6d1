/*
 * Projects decals onto terrain beneath a point. Spawn tilts the decal to an averaged slope taken
 * from several downward terrain raycasts around the ground point. SpawnAlpha keeps the decal
 * upright and dims its fade curve by how far the point is from the ground. Both do nothing for a
 * null prefab or a point that is too high, and both give the decal a fixed depth of
 * _verticalScale.
 */
using System;
using UnityEngine;
using ch.sycoforge.Decal;

public static class DecalSpawner 
{
    private const float _verticalScale = 50f;

	public static void Spawn(GameObject decalPrefab, Vector3 originPoint, float scale, float maxHight = 10f)
    {
        if (decalPrefab == null)
        {
            return;
        }
        
        Vector3 groundPoint = GameLogic.instance.navigationManager.GetGroundPoint(NavigationManager.SamplingType.TerrainRaycast, originPoint);
        // Points more than maxHight above the ground get no decal.
        if (originPoint.y - groundPoint.y > maxHight)
        {
            return;
        }
        
        Vector3 firstRaycast = groundPoint;
        // Rays start 100 units above the ground point and reach 200 down, so ground up to 100
        // units below that point is still hit.
        firstRaycast.y += 100;

        LayerMask mask = WorldUtils.TerrainLayerMask;

        RaycastHit hit;
        Vector3 normal = Vector3.up;
        // The sum starts at Vector3.up with a count of 1, so the average leans toward up and stays
        // up if every ray misses. Five hits on flat ground give 6 up vectors divided by 6.
        int normalCount = 1;
        // First Raycast
        if (Physics.Raycast(firstRaycast, Vector3.down, out hit, 200f, mask))
        {
            Debug.DrawLine(firstRaycast, hit.point, Color.red, 3);
            normal += hit.normal;
            normalCount++;
        }
        // Second Raycast in the left of the first one
        firstRaycast.x -= scale * 0.5f;
        if (Physics.Raycast(firstRaycast, Vector3.down, out hit, 200f, mask))
        {
            Debug.DrawLine(firstRaycast, hit.point, Color.red, 3);
            normal += hit.normal;
            normalCount++;
        }
        // Third Raycast in the right
        firstRaycast.x += scale;
        if (Physics.Raycast(firstRaycast, Vector3.down, out hit, 200f, mask))
        {
            Debug.DrawLine(firstRaycast, hit.point, Color.red, 3);
            normal += hit.normal;
            normalCount++;
        }
        // Fourth Raycast in the up
        firstRaycast.x = originPoint.x;
        firstRaycast.z += scale * 0.5f;
        if (Physics.Raycast(firstRaycast, Vector3.down, out hit, 200f, mask))
        {
            Debug.DrawLine(firstRaycast, hit.point, Color.red, 3);
            normal += hit.normal;
            normalCount++;
        }
        // Fifth Raycast in the down
        firstRaycast.z -= scale;
        if (Physics.Raycast(firstRaycast, Vector3.down, out hit, 200f, mask))
        {
            Debug.DrawLine(firstRaycast, hit.point, Color.red, 3);
            normal += hit.normal;
            normalCount++;
        }

        normal /= normalCount;

        EasyDecal ed = EasyDecal.Project(decalPrefab, groundPoint, normal, UnityEngine.Random.Range(0f, 360f));
        ed.transform.localScale = new Vector3(scale, _verticalScale, scale);
	}

    public static void SpawnAlpha(GameObject decalPrefab, Vector3 originPoint, float scale, float maxHeight)
    {
        if (decalPrefab == null)
        {
            return;
        }

        Vector3 groundPoint = GameLogic.instance.navigationManager.GetGroundPoint(NavigationManager.SamplingType.TerrainRaycast, originPoint);
        // Alpha is the straight-line distance to the ground divided by maxHeight. For example, 3
        // units with maxHeight 10 gives 0.3, so every fade key is scaled by 0.7. A non-positive
        // maxHeight gives 0, which means full strength.
        float alpha = maxHeight <= 0 ? 0 : ((originPoint - groundPoint).magnitude / maxHeight);
        // At alpha 1 or more, meaning at or beyond maxHeight, no decal is made.
        if (alpha < 1)
        {
            Vector3 eulerAngles = new Vector3(0, UnityEngine.Random.Range(0f, 360f), 0);

            EasyDecal ed = EasyDecal.Project(decalPrefab, groundPoint, Quaternion.Euler(eulerAngles));
            ed.transform.localScale = new Vector3(scale, _verticalScale, scale);

            AnimationCurve ac = ed.FadeoutCurve;
            for (int i= 0; i < ac.length; ++i)
            {
                Keyframe keyframe = ac.keys[i];
                keyframe.value *= (1-alpha);
                // keys returns a copy of the keyframes, so each edited key has to be written back
                // with MoveKey.
                ac.MoveKey(i, keyframe);
            }

            ed.StartFade(FadingMode.Automatic); 
        }
	}
}
