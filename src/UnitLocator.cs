/*
 * Finds components and structures around a point with Unity physics overlap queries, measuring
 * distance only in the horizontal x-z plane. ComponentsInArea is the base query: a tall vertical
 * capsule collects colliders, maps each one to a component and removes duplicates through a hash
 * set. The stepped searches call it repeatedly with growing radii and keep only results in the
 * current ring. They either stream every component nearest-first or return the closest match from
 * the first ring that has one. The structure variants use a cached Structure_Area layer mask and
 * measure distance from the structure's centre, adjusted by its radius.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

// UnitLocator contains utility functions for finding units (currently structures)
public static class UnitLocator
{
    /// <summary>
    /// Every stepped search clamps its step count to this, so one search makes at most 50 overlap
    /// queries.
    /// </summary>
    public const int MAX_STEPS_LIMIT = 50;

    /// <summary>
    /// The mask is looked up on first use and then reused from the two fields below.
    /// </summary>
    static int structureAreaMask
    {
        get
        {
            if (!structureAreaMaskSet)
            {
                structureAreaMaskSet = true;
                _structureAreaMask = LayerMask.GetMask("Structure_Area");
            }

            return _structureAreaMask;
        }
    }

    static bool structureAreaMaskSet;
    static int _structureAreaMask;

    public static IEnumerable<TComponent> ComponentsInArea<TComponent>(Vector3 source, float radius, LayerMask mask) where TComponent : class
    {
        // The capsule segment runs 100 plus twice the radius above and below the source, so height
        // is in practice ignored; radius 5 gives endpoints at y-110 and y+110.
        var offset = new Vector3(0, 100f + 2 * radius, 0);
        var unityAreaInhabitants =
            Physics.OverlapCapsule(source - offset, source + offset, radius, mask, QueryTriggerInteraction.Collide);
        // .Distinct() was not working for some reason
        HashSet<TComponent> areaInhabitants = new HashSet<TComponent>();
        foreach (var unityAreaInhabitant in unityAreaInhabitants)
        {
            TComponent component = null;
            if (unityAreaInhabitant.attachedRigidbody != null)
            {
                // the collider is an object's larger trigger collider
                component = unityAreaInhabitant.attachedRigidbody.GetComponent<TComponent>();
            }
            else
            {
                // the collider is a precise structure piece collider
                component = unityAreaInhabitant.GetComponentInParent<TComponent>();
            }

            if (component != null)
            {
                // Several colliders of one object can map to the same component, and the hash set
                // keeps it once.
                areaInhabitants.Add(component);
            }
        }

        // A hash set gives no defined order; the stepped searches sort by their own distance.
        return areaInhabitants;
    }
    
    public static bool AnyCollidersInSphere(Vector3 source, float radius, LayerMask mask)
    {
        // Unlike ComponentsInArea this tests a plain sphere, so height does matter here, and
        // triggers count as hits.
        return Physics.CheckSphere(source, radius, mask, QueryTriggerInteraction.Collide);
    }

    public static IEnumerable<TComponent> ComponentsByDistance<TComponent>(Vector3 source, float startRadius, float stepRadius, int stepsLimit, LayerMask mask) where TComponent : class
    {
        // The distance is horizontal from the component's transform, which relies on each result
        // being a Component.
        return ComponentsByDistance<TComponent>(source, startRadius, stepRadius, stepsLimit, mask, (s, c) => Distance(s, (c as Component).transform.position));
    }

    public static IEnumerable<StructureController> StructuresByDistance(Vector3 source, float startRadius, float stepRadius, int stepsLimit, bool fullOverlap)
    {
        return StructuresByDistance<StructureController>(source, startRadius, stepRadius, stepsLimit, fullOverlap);
    }

    public static IEnumerable<TStructure> StructuresByDistance<TStructure>(Vector3 source, float startRadius, float stepRadius, int stepsLimit, bool fullOverlap) where TStructure : StructureController
    {
        // Structures are always searched on the Structure_Area mask, and their distance accounts
        // for their radius.
        return ComponentsByDistance<TStructure>(source, startRadius, stepRadius, stepsLimit, structureAreaMask, (s, sc) => DistanceFromAreaCenter(s, sc.transform.position, sc.radius, fullOverlap));
    }

    /// <summary>
    /// A lazy iterator, so queries run only as the caller enumerates. Step i queries radius
    /// startRadius + i*stepRadius but keeps only distances in [previous radius, current radius), so
    /// each component comes out in one ring only. With start 10, step 5 and limit 3 the rings are
    /// [0,10), [10,15) and [15,20).
    /// </summary>
    static IEnumerable<TComponent> ComponentsByDistance<TComponent>(Vector3 source, float startRadius, float stepRadius, int stepsLimit, LayerMask mask, Func<Vector3, TComponent, float> distance) where TComponent : class
    {
        float minRadius = 0;
        float maxRadius = startRadius;
        // A negative limit becomes 0, which yields nothing, and limits above MAX_STEPS_LIMIT are
        // capped.
        stepsLimit = Mathf.Clamp(stepsLimit, 0, MAX_STEPS_LIMIT);
        for (int i = 0; i < stepsLimit; ++i)
        {
            IEnumerable<ComponentWithDistance<TComponent>> componentsInAreaWithDistance = ComponentsInArea<TComponent>(source, maxRadius, mask).Select((x) =>
            {
                return new ComponentWithDistance<TComponent>
                {
                    component = x,
                    distance = distance.Invoke(source, x),
                };
            })
            .Where(x => minRadius <= x.distance && x.distance < maxRadius);

            // Sorting within each ring, with rings growing outward, makes the whole sequence
            // nearest-first.
            foreach (var componentInAreaWithDistance in componentsInAreaWithDistance.OrderBy(x=>x.distance))
            {
                yield return componentInAreaWithDistance.component;
            }

            minRadius = maxRadius;
            maxRadius += stepRadius;
        }
    }

    /// <summary>
    /// Pairs a component with its computed distance so that filtering and sorting reuse one
    /// distance call per component.
    /// </summary>
    struct ComponentWithDistance<TComponent>
    {
        public TComponent component;
        public float distance;
    }
    
    public static TComponent ClosestComponent<TComponent>(Vector3 source, float startRadius, float stepRadius, int stepsLimit, LayerMask mask, Func<TComponent, bool> filter = null) where TComponent : class
    {
        return ClosestComponent<TComponent>(source, startRadius, stepRadius, stepsLimit, mask, (s, c) => Distance(s, (c as Component).transform.position), filter);
    }

    public static StructureController ClosestStructure(Vector3 source, float startRadius, float stepRadius, int stepsLimit, LayerMask mask, bool fullOverlap, Func<StructureController, bool> filter = null)
    {
        return ClosestStructure<StructureController>(source, startRadius, stepRadius, stepsLimit, fullOverlap, filter);
    }

    public static TStructure ClosestStructure<TStructure>(Vector3 source, float startRadius, float stepRadius, int stepsLimit, bool fullOverlap, Func<TStructure, bool> filter = null) where TStructure : StructureController
    {
        return ClosestComponent<TStructure>(source, startRadius, stepRadius, stepsLimit, structureAreaMask, (s, sc) => DistanceFromAreaCenter(s, sc.transform.position, sc.radius, fullOverlap), filter);
    }

    /// <summary>
    /// Uses the same ring expansion as ComponentsByDistance, but stops at the first ring with any
    /// match that passes the filter, so later rings are never queried. It returns null if no ring
    /// within the step limit holds a match.
    /// </summary>
    static TComponent ClosestComponent<TComponent>(Vector3 source, float startRadius, float stepRadius, int stepsLimit, LayerMask mask, Func<Vector3, TComponent, float> distance, Func<TComponent, bool> filter) where TComponent : class
    {
        float minRadius = 0;
        float maxRadius = startRadius;
        stepsLimit = Mathf.Clamp(stepsLimit, 0, MAX_STEPS_LIMIT);
        for (int i = 0; i < stepsLimit; ++i)
        {
            IEnumerable<ComponentWithDistance<TComponent>> componentsInAreaWithDistance;
            if (filter == null)
            {
                componentsInAreaWithDistance = ComponentsInArea<TComponent>(source, maxRadius, mask).Select((x) =>
                {
                    return new ComponentWithDistance<TComponent>
                    {
                        component = x,
                        distance = distance.Invoke(source, x),
                    };
                })
                .Where(x => minRadius <= x.distance && x.distance < maxRadius);
            }
            else
            {
                componentsInAreaWithDistance = ComponentsInArea<TComponent>(source, maxRadius, mask).Select((x) =>
                {
                    return new ComponentWithDistance<TComponent>
                    {
                        component = x,
                        distance = distance.Invoke(source, x),
                    };
                })
                .Where(x => minRadius <= x.distance && x.distance < maxRadius)
                .Where(x => filter(x.component));
            }

            TComponent closestComponentInArea = null;
            float minDistance = Mathf.Infinity;

            foreach (var componentInAreaWithDistance in componentsInAreaWithDistance)
            {
                // The comparison is strict, so on equal distances the first component enumerated
                // wins.
                if (closestComponentInArea == null || componentInAreaWithDistance.distance < minDistance)
                {
                    closestComponentInArea = componentInAreaWithDistance.component;
                    minDistance = componentInAreaWithDistance.distance;
                }
            }

            if (closestComponentInArea != null)
            {
                return closestComponentInArea;
            }

            minRadius = maxRadius;
            maxRadius += stepRadius;
        }

        return null;
    }

    public static IEnumerable<TComponent> StructureComponentsInArea<TComponent>(Vector3 source, float radius) where TComponent : class
    {
        return ComponentsInArea<TComponent>(source, radius, structureAreaMask);
    }

    public static IEnumerable<StructureController> StructuresInArea(Vector3 source, float radius, bool fullOverlap)
    {
        return StructuresInArea<StructureController>(source, radius, fullOverlap);
    }

    public static IEnumerable<TStructure> StructuresInArea<TStructure>(Vector3 source, float radius, bool fullOverlap) where TStructure : StructureController
    {
        // With full overlap only structures lying wholly inside the radius are kept: centre
        // distance plus structure radius must not exceed the radius. Otherwise every structure
        // whose area collider touches the capsule counts.
        if (fullOverlap)
        {
            return StructureComponentsInArea<TStructure>(source, radius).Where(structure => IsInArea(source, radius, structure.transform.position, structure.radius, true));
        }
        else
        {
            return StructureComponentsInArea<TStructure>(source, radius);
        }
    }
    
    public static bool AnyStructureInSphere(Vector3 source, float radius)
    {
        return AnyCollidersInSphere(source, radius, structureAreaMask);
    }

    public static Vector2 Location(Vector3 position)
    {
        // Drops height, mapping world x and z to the 2D x and y.
        return new Vector2(position.x, position.z);
    }

    public static float Distance(Vector3 source, Vector3 target)
    {
        return Vector2.Distance(Location(source), Location(target));
    }

    public static float SqrDistance(Vector3 source, Vector3 target)
    {
        // Skips the square root; compare the result against a squared radius.
        return (Location(target) - Location(source)).sqrMagnitude;
    }

    // for fullOverlap (simulates an area targeted by a floating structure), make sure to either
    // a) smartly subtract the floating structure's own radius from targetRadius paramaters, or
    // b) pass targetRadius = 0, if you're simulating a source-less area of effect which cares about the exact point
    public static float DistanceFromAreaEdge(Vector3 areaSource, float areaRadius, Vector3 target, float targetRadius, bool fullOverlap)
    {
        var distance = Distance(areaSource, target);
        return !fullOverlap ? (distance - targetRadius - areaRadius) : (distance + targetRadius - areaRadius);
    }

    // if any piece of a structure crosses inside the defined area, we count that structure as inside of it
    // give full overlap by adding structure's radius to range // if the exact center point of a structure is crossed inside the defined area, we count that structure as inside of it
    public static float DistanceFromAreaEdge(Vector3 areaSource, float areaRadius, StructureController target, bool fullOverlap)
    {
        return DistanceFromAreaEdge(areaSource, areaRadius, target.transform.position, target.radius, fullOverlap);
    }

    // distance from area center : for a structure to be considered in the area, its CENTER (overlap) must be inside the area
    public static float DistanceFromAreaCenter(Vector3 areaSource, Vector3 target, float targetRadius, bool fullOverlap)
    {
        // Without full overlap this is the distance to the target's nearest edge (10-2 = 8); with
        // full overlap it is the distance to its farthest edge (10+2 = 12).
        var distance = Distance(areaSource, target);
        return !fullOverlap ? (distance - targetRadius) : (distance + targetRadius);
    }

    public static bool IsInArea(Vector3 areaSource, float areaRadius, Vector3 target, float targetRadius, bool fullOverlap)
    {
        // The test is <= 0, so a target exactly touching the area edge counts as inside.
        return DistanceFromAreaEdge(areaSource, areaRadius, target, targetRadius, fullOverlap) <= 0;
    }

    // if any piece of a structure crosses inside the defined area, we count that structure as inside of it
    // give full overlap by adding structure's radius to range // if the exact center point of a structure is crossed inside the defined area, we count that structure as inside of it
    public static bool IsInArea(Vector3 areaSource, float areaRadius, StructureController target, bool fullOverlap)
    {
        // Uses the structure's transform position and radius in the same edge test as the overload
        // above.
        return DistanceFromAreaEdge(areaSource, areaRadius, target.transform.position, target.radius, fullOverlap) <= 0;
    }
}
