/*
 * Tracks the interactive unit and the point under the pointer, highlights that unit when
 * highlighting is on, and places the action placeholder above the unit or the hit point. UpdateHit
 * picks the unit and the point from mouse raycasts or from controller data. Update then positions
 * the placeholder, and ClearUnit drops the unit. The helper subscribes to the current unit's
 * isInteractiveChanged and unsubscribes when the unit changes or is cleared, so a unit that stops
 * being interactive is dropped. The highlighted field records whether Highlight has been applied
 * to the unit without a matching Dehighlight.
 */
using System;
using Extensions.UnityEngine;
using UnityEngine;
public class UISceneInputUtilPointer
{
	private IUnit _unitUnderPointer;

	private IUnitProxy _unitProxyUnderPointer;

	private bool highlighted;

	private float _onUnitActionVerticalOffset;

	private float _offUnitActionVerticalOffset;

	/// <summary>
	/// This can stay null. The wrappers below check it, but Update uses it directly, so calling
	/// Update with the pointer inside the scene needs a manager.
	/// </summary>
	private UIActionPlaceholderManager actionPlaceholderManager;

	public IUnit unitUnderPointer
	{
		get
		{
			// Returns null for a stored unit that is no longer interactive, even though the field
			// still holds it.
			if (_unitUnderPointer == null || !_unitUnderPointer.isInteractive)
			{
				return null;
			}
			return _unitUnderPointer;
		}
	}

	public IUnitProxy unitProxyUnderPointer
	{
		get
		{
			if (_unitProxyUnderPointer == null || unitUnderPointer == null)
			{
				return null;
			}
			return _unitProxyUnderPointer;
		}
	}

	public bool highlightingEnabled { get; private set; }

	public Vector3? hitPoint { get; private set; }

	public Vector3? actionPlaceholderPositionOverride { get; set; }

	public Color? highlightColor { get; private set; }

	public UISceneInputUtilPointer(UIActionPlaceholderManager actionPlaceholderManager, float onUnitActionVerticalOffset, float offUnitActionVerticalOffset)
	{
		if (actionPlaceholderManager != null)
		{
			this.actionPlaceholderManager = actionPlaceholderManager;
		}
		_onUnitActionVerticalOffset = onUnitActionVerticalOffset;
		_offUnitActionVerticalOffset = offUnitActionVerticalOffset;
	}

	public void EnableHighlighting()
	{
		// Highlight only has an effect if an interactive unit is already stored.
		if (!highlightingEnabled)
		{
			highlightingEnabled = true;
			Highlight();
		}
	}

	public void DisableHighlighting()
	{
		if (highlightingEnabled)
		{
			highlightingEnabled = false;
			Dehighlight();
		}
	}

	public void SetHighlightColor(Color color)
	{
		highlightColor = color;
		if (highlightingEnabled)
		{
			UpdateHighlightColor();
		}
	}

	public void ResetHighlightColor()
	{
		highlightColor = null;
		if (highlightingEnabled)
		{
			UpdateHighlightColor();
		}
	}

	public void EnableActionPlaceholder()
	{
		if (actionPlaceholderManager != null)
		{
			actionPlaceholderManager.SetActive(active: true);
		}
	}

	public void DisableActionPlaceholder()
	{
		if (actionPlaceholderManager != null)
		{
			actionPlaceholderManager.SetActive(active: false);
		}
	}

	public void SetAction(GameObject actionPrefab)
	{
		if (actionPlaceholderManager != null)
		{
			actionPlaceholderManager.SetAction(actionPrefab);
		}
	}

	public void SpawnClickAction(PooledMonoBehaviour actionClickPrefab)
	{
		if (actionPlaceholderManager != null)
		{
			actionPlaceholderManager.SpawnClickAction(actionClickPrefab);
		}
	}

	public void UpdateHit(bool pointerInsideScene, UISceneInputInfo uiSceneInputInfo, int colliderLayer, Func<IUnit, bool> ignoreUnitCallback = null)
	{
		if (uiSceneInputInfo.keyboardInput)
		{
			// With keyboard input, hitPoint is the raycast point only when the pointer is in the
			// scene and hit something. Controller input always uses the controller's terrain
			// position.
			if (pointerInsideScene && uiSceneInputInfo.mouseHit.collider != null)
			{
				hitPoint = uiSceneInputInfo.mouseHit.point;
			}
			else
			{
				hitPoint = null;
			}
		}
		else
		{
			hitPoint = uiSceneInputInfo.controllerTerrainPosition;
		}
		IUnit iUnit;
		if (uiSceneInputInfo.keyboardInput)
		{
			_unitProxyUnderPointer = UISceneInputUtilUnit.GetUnitProxyHit(uiSceneInputInfo.mouseHit, colliderLayer);
			// The proxy is checked first, and a proxy hit stands in for its unit.
			if (_unitProxyUnderPointer != null)
			{
				iUnit = _unitProxyUnderPointer.unit;
			}
			else
			{
				iUnit = UISceneInputUtilUnit.GetUnitHit(uiSceneInputInfo.mouseHit, colliderLayer);
			}
			// An ignored unit is dropped, and the hit point falls back to the terrain point.
			if (ignoreUnitCallback != null && ignoreUnitCallback(iUnit))
			{
				iUnit = null;
				_unitProxyUnderPointer = null;
				hitPoint = uiSceneInputInfo.mouseTerrainHit.point;
			}
		}
		else
		{
			iUnit = uiSceneInputInfo.controllerUnit;
			if (ignoreUnitCallback != null && ignoreUnitCallback(iUnit))
			{
				iUnit = null;
				_unitProxyUnderPointer = null;
				hitPoint = uiSceneInputInfo.controllerTerrainPosition;
			}
		}
		// For the same unit, highlight and subscription are left as they are, though the proxy
		// field has already been updated.
		if (iUnit == _unitUnderPointer)
		{
			return;
		}
		// The old unit is dehighlighted and unsubscribed before the new one is stored, highlighted
		// and subscribed.
		if (_unitUnderPointer != null)
		{
			Dehighlight();
			_unitUnderPointer.isInteractiveChanged -= unitUnderPointer_isInteractiveChanged;
		}
		_unitUnderPointer = iUnit;
		if (iUnit != null)
		{
			Highlight();
			_unitUnderPointer.isInteractiveChanged += unitUnderPointer_isInteractiveChanged;
		}
	}

	public void Update(bool pointerInsideScene)
	{
		if (!pointerInsideScene)
		{
			return;
		}
		// An override takes precedence and always uses the off-unit offset.
		if (!actionPlaceholderPositionOverride.HasValue)
		{
			if (_unitUnderPointer != null)
			{
				actionPlaceholderManager.SetPosition(_unitUnderPointer.actionsPosition);
				actionPlaceholderManager.SetActionOffset(new Vector3(0f, _onUnitActionVerticalOffset, 0f));
			}
			else
			{
				// With no unit and no hit point, the placeholder keeps its last position but
				// switches to the off-unit offset.
				if (hitPoint.HasValue)
				{
					actionPlaceholderManager.SetPosition(hitPoint.Value);
				}
				actionPlaceholderManager.SetActionOffset(new Vector3(0f, _offUnitActionVerticalOffset, 0f));
			}
		}
		else
		{
			actionPlaceholderManager.SetPosition(actionPlaceholderPositionOverride.Value);
			actionPlaceholderManager.SetActionOffset(new Vector3(0f, _offUnitActionVerticalOffset, 0f));
		}
	}

	public void ClearUnit()
	{
		if (_unitUnderPointer != null)
		{
			Dehighlight();
			_unitUnderPointer.isInteractiveChanged -= unitUnderPointer_isInteractiveChanged;
		}
		_unitUnderPointer = null;
		_unitProxyUnderPointer = null;
	}

	private void Highlight()
	{
		// These guards make repeated calls harmless and skip non-interactive units.
		if (!highlighted && highlightingEnabled && _unitUnderPointer != null && _unitUnderPointer.isInteractive)
		{
			highlighted = true;
			UpdateHighlightColor();
			_unitUnderPointer.Highlight();
		}
	}

	private void Dehighlight()
	{
		if (highlighted && _unitUnderPointer != null)
		{
			highlighted = false;
			_unitUnderPointer.Dehighlight();
			// This clears the stored colour and, while highlighting is enabled, writes null to the
			// unit, so a colour from SetHighlightColor is lost after each dehighlight.
			ResetHighlightColor();
		}
	}

	private void UpdateHighlightColor()
	{
		if (_unitUnderPointer != null)
		{
			_unitUnderPointer.highlightColor = highlightColor;
		}
	}

	public void unitUnderPointer_isInteractiveChanged(IUnit unit)
	{
		// An event from any unit other than the current one removes this handler from that unit.
		if (!_unitUnderPointer.IsNull() && unit == _unitUnderPointer)
		{
			if (_unitUnderPointer.isInteractive)
			{
				Highlight();
			}
			else
			{
				ClearUnit();
			}
		}
		else if (unit != null)
		{
			unit.isInteractiveChanged -= unitUnderPointer_isInteractiveChanged;
		}
	}
}
