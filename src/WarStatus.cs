/*
 * Tracks the hives in a war and derives the war's active flag from them, true while any tracked
 * hive status is active. Add and Remove subscribe and unsubscribe each status's activeChanged so
 * every change recomputes the flag. The flag's setter drives the music snapshot, the tips UI and
 * listeners. OnLoadFinished must follow LoadGame to restore subscriptions and minimap animations.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using AL.SoundManager;

public class WarStatus : IWarStatus, ISaveLoad {

    public event Action<IWarStatus, bool> activeChanged;

    public event Action<IWarStatus, IHiveWaveStatus> hiveAdded;

    public event Action<IWarStatus, IHiveWaveStatus> hiveRemoved;

	List<IHiveWaveStatus> _hives = new List<IHiveWaveStatus>();
    bool _active;

    public bool active {
        get {
            return _active;
        }
        // Does nothing when the value is unchanged. During FinalBattle and Outro the music is left
        // alone, but the tips UI and activeChanged still update.
        private set {
            if (_active != value) {
                _active = value;
                if (GameLogic.instance.gameState != GameLogic.GameState.FinalBattle && GameLogic.instance.gameState != GameLogic.GameState.Outro) {
                    if (value) {
                        SoundManager.instance.TransitionToSnapshot("InGameAction");
                        SoundManager.instance.PlaySoundEffect(GameLogic.instance.gameSettings.hive.wartimeStartSound);
                    } else {
                        SoundManager.instance.TransitionToSnapshot("InGameNormal");
                    }
                }
                GameLogic.instance.uiTipsonManager.SetWartime(value);

                if (activeChanged != null) {
                    activeChanged(this, value);
                }
            }
        }
    }

    public bool allHyperactive {
        get {
            // All is true for an empty list, so with no hives this equals active alone.
            return active && _hives.All(x => x.hyperactive);
        }
    }

    public float timeToStart {
        get {
            // Min throws on an empty sequence, so no hives yields 0; hives at 5 and 12 give 5.
            return _hives.Count <= 0 ? 0.0f : _hives.Min(groupStatus => groupStatus.timeToStart);
        }
    }

    public IEnumerable<IHiveWaveStatus> hives {
        get {
            return _hives;
        }
    }

	public void Add(IHiveWaveStatus hiveStatus) {
        // Computed before the list add, so the new hive's own flag is ORed in.
        active = AnyHiveStatusActive() || hiveStatus.active;
        hiveStatus.activeChanged += OnHiveStatusActiveChanged;
        _hives.Add(hiveStatus);
        hiveStatus.hive.AnimateMinimapIcon();

        if (hiveAdded != null) {
            hiveAdded(this, hiveStatus);
        }
	}

    public void Remove(IHiveWaveStatus hiveStatus) {
        if (_hives.Remove(hiveStatus)) {
            hiveStatus.activeChanged -= OnHiveStatusActiveChanged;
            hiveStatus.hive.StopAnimateMinimapIcon();

            // Fires before active is recomputed, so listeners still see the previous war state.
            if (hiveRemoved != null) {
                hiveRemoved(this, hiveStatus);
            }

            active = AnyHiveStatusActive();
        }
    }

    public bool AnyHiveStatusActive() {
        return _hives.Count > 0 && _hives.Any(hiveStatus => hiveStatus.active == true);
    }

    void OnHiveStatusActiveChanged(IHiveWaveStatus hiveStatus, bool hiveStatusActive) {
        active = AnyHiveStatusActive();
    }

    public void SaveGame(ISaveLoadContext ctx) {
        ctx.Custom<bool>("_active", _active);
        ctx.Custom<List<IHiveWaveStatus>>("_hives", _hives);
    }

    public void LoadGame(ISaveLoadContext ctx) {
        // Assigns the field directly, skipping the setter, so loading plays no sound and raises no
        // event.
        _active = (bool)ctx.Custom("_active");
        _hives = (List<IHiveWaveStatus>)ctx.Custom<List<IHiveWaveStatus>>("_hives", _hives);
    }

    public void OnLoadFinished() {
        for (int i = 0; i < _hives.Count; i++) {
            _hives[i].activeChanged += OnHiveStatusActiveChanged;
            _hives[i].hive.AnimateMinimapIcon();
        }
    }
}
