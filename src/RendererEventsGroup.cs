/*
 * Merges the visibility of several renderers into one visible or invisible signal. Each renderer
 * gets a RendererEvents component whose events feed a shared ShowCounter. The group raises its own
 * becameVisible or becameInvisible only when the counter's Show or Hide returns true, and
 * isVisible reads the counter's isShown. The constructor counts renderers that are already visible
 * without raising events, while Add and Remove change the count and can raise them.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class RendererEventsGroup : IRendererEvents
{
    public event Action becameVisible;
    public event Action becameInvisible;

    private ShowCounter _isVisibleCounter = default(ShowCounter);

    public RendererEventsGroup()
    {
    }

    public RendererEventsGroup(IEnumerable<Renderer> renderers)
    {
        foreach (var renderer in renderers) {
            var rendererEvents = renderer.gameObject.AddComponent<RendererEvents>();
            rendererEvents.becameVisible += OnRendererBecameVisible;
            rendererEvents.becameInvisible += OnRendererBecameInvisible;
            // Only counted here: no listener can have subscribed while the constructor is still
            // running.
            if (rendererEvents.isVisible) {
                _isVisibleCounter.Show();
            }
        }
    }

    public bool isVisible { get { return _isVisibleCounter.isShown; } }

    public void Add(Renderer renderer)
    {
        var rendererEvents = renderer.gameObject.AddComponent<RendererEvents>();
        if (rendererEvents != null) {
            rendererEvents.becameVisible += OnRendererBecameVisible;
            rendererEvents.becameInvisible += OnRendererBecameInvisible;
            if (rendererEvents.isVisible) {
                if (_isVisibleCounter.Show()) {
                    if (becameVisible != null) {
                        becameVisible();
                    }
                }
            }
        }
    }

    public void Remove(Renderer renderer)
    {
        // GetComponent returns the first RendererEvents on the object, and that component stays
        // attached after being unsubscribed.
        var rendererEvents = renderer.gameObject.GetComponent<RendererEvents>();
        if (rendererEvents != null) {
            rendererEvents.becameVisible -= OnRendererBecameVisible;
            rendererEvents.becameInvisible -= OnRendererBecameInvisible;
            // If the removed renderer was counted as visible, its share is taken back so that the
            // group can turn invisible.
            if (rendererEvents.isVisible) {
                if (_isVisibleCounter.Hide()) {
                    if (becameInvisible != null) {
                        becameInvisible();
                    }
                }
            }
        }
    }

    private void OnRendererBecameVisible()
    {
        if (_isVisibleCounter.Show()) {
            if (becameVisible != null) {
                becameVisible();
            }
        }
    }

    private void OnRendererBecameInvisible()
    {
        if (_isVisibleCounter.Hide()) {
            if (becameInvisible != null) {
                becameInvisible();
            }
        }
    }
}
