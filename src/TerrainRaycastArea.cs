/*
 * Passes trigger enter and exit events from child colliders on the terrain raycast area layer to
 * terrain navigators, filtered by a serialized area type. Awake adds an event component to each
 * matching collider and subscribes both handlers to it. Each handler then checks the navigator's
 * kind against _type before notifying the navigator.
 */
using System;
using UnityEngine;

public class TerrainRaycastArea : MonoBehaviour
{
    private class TerrainRaycastAreaColliderEvents : ColliderTriggerComponentEvents<ITerrainNavigator>
    {
        
    }

    [SerializeField]
    private Type _type = Type.Both;
    
    [Serializable]
    private enum Type
    {
        Ground,
        Air,
        Both
    }
    
    private void Awake()
    {
        var colliders = GetComponentsInChildren<Collider>();
        // The object is switched off while components are added, and switched back on only if it
        // was active before, so an inactive object stays inactive.
        var active = gameObject.activeSelf;
        gameObject.SetActive(false);
        foreach (var collider in colliders)
        {
            // Colliders that already carry the events component are skipped, so the handlers are
            // not subscribed a second time.
            if (collider.gameObject.layer == WorldUtils.TerrainRaycastAreaLayer && collider.GetComponent<TerrainRaycastAreaColliderEvents>() == null)
            {
                var events = collider.gameObject.AddComponent<TerrainRaycastAreaColliderEvents>();
                events.entered += TerrainRaycastAreaEvents_entered;
                events.exited += TerrainRaycastAreaEvents_exited;
            }
        }
        if (active)
        {
            gameObject.SetActive(true);
        }
    }
    
    private bool HandleNavigator(ITerrainNavigator navigator)
    {
        // Both accepts every navigator; Air and Ground each accept their own navigator kind and
        // also navigators whose kind is Both.
        switch (_type)
        {
            case Type.Both:
                return true;
            case Type.Air:
                return navigator.terrainNavigatorType == TerrainNavigatorType.Both || 
                       navigator.terrainNavigatorType == TerrainNavigatorType.Air;
            case Type.Ground:
                return navigator.terrainNavigatorType == TerrainNavigatorType.Both ||
                       navigator.terrainNavigatorType == TerrainNavigatorType.Ground;
            default:
                return false;
        }
    }

    private void TerrainRaycastAreaEvents_entered(ITerrainNavigator navigator)
    {
        if (HandleNavigator(navigator))
        {
            navigator.EnteredTerrainRaycastArea();
        }
    }

    private void TerrainRaycastAreaEvents_exited(ITerrainNavigator navigator)
    {
        if (HandleNavigator(navigator))
        {
            navigator.ExitedTerrainRaycastArea();
        }
    }
}
