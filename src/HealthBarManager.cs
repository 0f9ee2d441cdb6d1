/*
 * Places pooled health bars over their target transforms in LateUpdate and turns them to the main
 * camera's rotation. Bars live in one packed array split by _HealthBarDatasMovingOffset. Slots
 * below the offset hold still bars, which are only rotated when the camera turns. Slots from the
 * offset up to the count hold moving bars, whose positions are copied from their targets every
 * frame. Add, Remove and SetMoving swap entries to keep both parts contiguous, and they rewrite
 * each handle's index, which the IHealthBarData handles returned by Add rely on.
 */
using UnityEngine;

[RequireComponent(typeof(Canvas))]
public class HealthBarManager : MonoBehaviour {

    private Transform _MainCameraTransform = null;
    private Quaternion _lastCameraRotation = Quaternion.identity;
    /// <summary>
    /// Starts at 128 entries and doubles when full; only the first _HealthBarDatasCount slots are
    /// in use.
    /// </summary>
    private HealthBarDataInternal[] _HealthBarDatas = new HealthBarDataInternal[ARRAY_START_SIZE];
    private int _HealthBarDatasMovingOffset = 0;
    private int _HealthBarDatasCount = 0;

    private const int ARRAY_START_SIZE = 128;
    private const int ARRAY_GROW_RATIO = 2;

    void Awake() {
        // Camera.main is read once, so bars keep facing the camera that was main at Awake.
        _MainCameraTransform = Camera.main.transform;
    }

    private void LateUpdate() {
        // While GameLogic.isLoadingSaving is set, no bar is moved or turned.
        if (GameLogic.isLoadingSaving) {
            return;
        }

        Quaternion mainCameraRotation = _MainCameraTransform.rotation;
        // Comparing with last frame's rotation lets still bars skip work on frames when the camera
        // did not turn.
        bool cameraRotated = mainCameraRotation != _lastCameraRotation;
        _lastCameraRotation = mainCameraRotation;

        if(cameraRotated) {
            for (int i = 0; i < _HealthBarDatasMovingOffset; i++) {
                _HealthBarDatas[i].healthBarTransform.rotation = mainCameraRotation;
            }
            for (int i = _HealthBarDatasMovingOffset; i < _HealthBarDatasCount; i++) {
                _HealthBarDatas[i].healthBarTransform.position = _HealthBarDatas[i].healthBarTarget.position;
                _HealthBarDatas[i].healthBarTransform.rotation = mainCameraRotation;
            }
        } else {
            for (int i = _HealthBarDatasMovingOffset; i < _HealthBarDatasCount; i++) {
                _HealthBarDatas[i].healthBarTransform.position = _HealthBarDatas[i].healthBarTarget.position;
            }
        }
    }

    public IHealthBarData Add(Pool healthBarPool, Transform healthBarTarget) {
        var healthBarDataInternal = new HealthBarDataInternal();
        healthBarDataInternal.healthBarData = new HealthBarData();
        healthBarDataInternal.healthBarData.healthBarManager = this;
        GameObject healthBarObject = healthBarPool.TakeInactiveInstance();
        healthBarDataInternal.healthBarData.healthBar = healthBarObject.GetComponent<HealthBar>();
        healthBarDataInternal.healthBarTransform = healthBarObject.transform;
        healthBarDataInternal.healthBarTarget = healthBarTarget;

        // Growing before the write keeps the slot at _HealthBarDatasCount in range.
        if(_HealthBarDatasCount == _HealthBarDatas.Length) {
            GrowArray();
        }

        // New bars are appended after all others, so they start in the moving part.
        healthBarDataInternal.healthBarData.index = _HealthBarDatasCount;
        _HealthBarDatas[healthBarDataInternal.healthBarData.index] = healthBarDataInternal;
        _HealthBarDatasCount++;
        // SetParent with false keeps local values. The world position and rotation set next put
        // the bar on its target, facing the camera, before it is activated.
        healthBarDataInternal.healthBarTransform.SetParent(this.transform, false);
        healthBarDataInternal.healthBarTransform.position = healthBarDataInternal.healthBarTarget.position;
        healthBarDataInternal.healthBarTransform.rotation = _MainCameraTransform.rotation;
        healthBarObject.SetActive(true);

        return healthBarDataInternal.healthBarData;
    }

    public void Remove(Pool healthBarPool, IHealthBarData healthBarDataInterface) {
        var healthBarData = healthBarDataInterface as HealthBarData;
        if (healthBarData != null) {
            int healthBarDataIndex = healthBarData.index;
            int lastIndex = _HealthBarDatasCount - 1;
            // wasMoving is read from the index before any swap below changes it.
            bool wasMoving = _HealthBarDatasMovingOffset <= healthBarData.index;
            if (0 <= healthBarDataIndex && healthBarDataIndex < _HealthBarDatasCount) {
                // The slot must still hold this same handle, so a stale handle is ignored.
                if(_HealthBarDatas[healthBarDataIndex].healthBarData == healthBarData) {
                    if(wasMoving) {
                        // A moving bar is replaced by the last entry, which is also moving.
                        if(healthBarDataIndex != lastIndex) {
                            _HealthBarDatas[healthBarDataIndex] = _HealthBarDatas[lastIndex];
                            _HealthBarDatas[healthBarDataIndex].healthBarData.index = healthBarDataIndex;
                        }
                    } else {
                        // A still bar is replaced by the last still bar, and that slot is then
                        // filled by the last entry. For example, with offset 3 and count 5,
                        // removing index 1 moves slot 2 to slot 1 and slot 4 to slot 2, leaving
                        // offset 2 and count 4.
                        int prevOffset = _HealthBarDatasMovingOffset - 1;
                        if (healthBarDataIndex != prevOffset) {
                            _HealthBarDatas[healthBarDataIndex] = _HealthBarDatas[prevOffset];
                            _HealthBarDatas[healthBarDataIndex].healthBarData.index = healthBarDataIndex;
                        }
                        if (prevOffset != lastIndex) {
                            _HealthBarDatas[prevOffset] = _HealthBarDatas[lastIndex];
                            _HealthBarDatas[prevOffset].healthBarData.index = prevOffset;
                        }
                    }
                    // The vacated last slot drops its references so the array no longer points at
                    // the removed bar.
                    _HealthBarDatas[lastIndex].healthBarData = null;
                    _HealthBarDatas[lastIndex].healthBarTransform = null;
                    _HealthBarDatas[lastIndex].healthBarTarget = null;
                    _HealthBarDatasCount--;
                    if (!wasMoving) {
                        _HealthBarDatasMovingOffset--;
                    }
                    // The bar object goes back to the pool and the handle's index becomes -1, so
                    // later calls through the handle fail the range checks and do nothing.
                    healthBarPool.ReturnInstance(healthBarData.healthBar.gameObject);
                    healthBarData.index = -1;
                    healthBarData.healthBar = null;
                }
            }
        }
    }

    private void SetMoving(HealthBarData healthBarData, bool moving) {
        if (healthBarData != null) {
            int healthBarDataIndex = healthBarData.index;
            bool wasMoving = _HealthBarDatasMovingOffset <= healthBarData.index;
            if (0 <= healthBarDataIndex && healthBarDataIndex < _HealthBarDatasCount) {
                if(wasMoving == moving) {
                    return;
                }
                if (wasMoving) {    //now not moving
                    int offset = _HealthBarDatasMovingOffset;
                    // Swapping with the first moving slot and then raising the offset puts this
                    // entry at the end of the still part. For example, with offset 2, index 4
                    // swaps with slot 2 and the offset becomes 3.
                    if (healthBarDataIndex != offset) {
                        var oldData = _HealthBarDatas[healthBarDataIndex];
                        _HealthBarDatas[healthBarDataIndex] = _HealthBarDatas[offset];
                        _HealthBarDatas[healthBarDataIndex].healthBarData.index = healthBarDataIndex;
                        _HealthBarDatas[offset] = oldData;
                        _HealthBarDatas[offset].healthBarData.index = offset;
                    }
                    _HealthBarDatasMovingOffset++;
                } else {    //now moving
                    int prevOffset = _HealthBarDatasMovingOffset - 1;
                    // Swapping with the last still slot and then lowering the offset puts this
                    // entry at the start of the moving part.
                    if (healthBarDataIndex != prevOffset) {
                        var oldData = _HealthBarDatas[healthBarDataIndex];
                        _HealthBarDatas[healthBarDataIndex] = _HealthBarDatas[prevOffset];
                        _HealthBarDatas[healthBarDataIndex].healthBarData.index = healthBarDataIndex;
                        _HealthBarDatas[prevOffset] = oldData;
                        _HealthBarDatas[prevOffset].healthBarData.index = prevOffset;
                    }
                    _HealthBarDatasMovingOffset--;
                }
            }
        }
    }

    /// <summary>
    /// Places one bar immediately; LateUpdate only rotates still bars, so a still bar whose target
    /// moved needs this call.
    /// </summary>
    private void UpdatePositionAndRotation(HealthBarData healthBarData) {
        if (healthBarData != null) {
            int healthBarDataIndex = healthBarData.index;
            if (0 <= healthBarDataIndex && healthBarDataIndex < _HealthBarDatasCount) {
                _HealthBarDatas[healthBarDataIndex].healthBarTransform.position = _HealthBarDatas[healthBarDataIndex].healthBarTarget.position;
                _HealthBarDatas[healthBarDataIndex].healthBarTransform.rotation = _MainCameraTransform.rotation;
            }
        }
    }

    private void GrowArray() {
        HealthBarDataInternal[] copy = _HealthBarDatas;
        // Only the used entries are copied into the doubled array. The structs are copied by
        // value, but their fields still refer to the same handles and transforms.
        _HealthBarDatas = new HealthBarDataInternal[_HealthBarDatas.Length * ARRAY_GROW_RATIO];

        for(int i = 0; i < _HealthBarDatasCount; i++) {
            _HealthBarDatas[i] = copy[i];
        }
    }

    /// <summary>
    /// Per-slot record kept by value in the array; its handle is the shared object whose index is
    /// kept in step with the slot.
    /// </summary>
    private struct HealthBarDataInternal {
        public HealthBarManager.HealthBarData healthBarData;
        public Transform healthBarTransform;
        public Transform healthBarTarget;
    }

    /// <summary>
    /// The handle a caller keeps for one bar; moving chooses whether the bar follows its target
    /// every frame.
    /// </summary>
    public interface IHealthBarData {
        HealthBar healthBar { get; }
        bool moving { get; set; }
        void UpdatePositionAndRotation();
    }

    private class HealthBarData : IHealthBarData {
        public HealthBarManager healthBarManager;
        public int index;

        public HealthBar healthBar { get; set; }
        public bool moving { 
            get {
                // Moving is derived from where the entry sits relative to the offset, so it stays
                // correct after any swap.
                return healthBarManager._HealthBarDatasMovingOffset <= index;
            }
            set {
                healthBarManager.SetMoving(this, value);
            }
        }
        public void UpdatePositionAndRotation() {
            healthBarManager.UpdatePositionAndRotation(this);
        }
    }
}
