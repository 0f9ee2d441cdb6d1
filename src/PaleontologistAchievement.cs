/*
 * A unit whose only selection effect is adding one to the Paleontologist achievement. Highlighting
 * is delegated to the required HighlightingSwitch component, which is fetched in Awake. Colour
 * changes are announced through highlightColorChanged, while the other unit events discard their
 * subscribers.
 */
using System;
using UnityEngine;

[RequireComponent( typeof( HighlightingSwitch ) )]
public class PaleontologistAchievement : MonoBehaviour, IIdentifiable, IUnit
{
	private HighlightingSwitch HiglightSwitcher;
	private Color? _hightlightColor;


	private void Awake()
	{
		HiglightSwitcher = GetComponent<HighlightingSwitch>();
	}


	#region IUnit

	public float radius { get; private set; }

	public UnitSettings settings { get; private set; }

	public virtual Vector3 actionsPosition { get { return transform.position; } }

	public bool isInteractive { get { return true; } }

	public bool isSelected { get { return false; } }

	public bool isHighlighted { get { return false; } }

	public Color? highlightColor
	{
		get
		{
			return _hightlightColor;
		}
		set
		{
			// The comparison is on nullable values, so assigning the current colour, or null
			// twice, raises no event.
			if (_hightlightColor != value)
			{
				_hightlightColor = value;

				if ( highlightColorChanged != null )
					highlightColorChanged( this, _hightlightColor );
			}
		}
	}

	public event Action<IUnit> destroyed { add { } remove { } }

	public event Action<IUnit> isInteractiveChanged { add { } remove { } }

	public event Action<IUnit, bool> isSelectedChanged { add { } remove { } }

	public event Action<IUnit, bool> isHighlightedChanged { add { } remove { } }

	public event Action<IUnit, Color?> highlightColorChanged;


	public void Select()
	{
		// Each selection adds one, so repeated selections keep counting until the achievement
		// completes and ignores further updates.
		AchievementManager.instance.AddAmount( EAchievement.Paleontologist, 1 );
	}

	public void Deselect()
	{
	}

	public void Highlight()
	{
		if ( HiglightSwitcher != null )
			HiglightSwitcher.TurnOn();
	}

	public void Dehighlight()
	{
		// Clearing the colour first raises highlightColorChanged with null if a colour was set,
		// then the switch turns off.
		highlightColor = null;

		if ( HiglightSwitcher != null )
			HiglightSwitcher.TurnOff();
	}
	#endregion

	#region IIdentifiable

	string IIdentifiable.name { get { return name; } }

	GameObject IIdentifiable.gameObject { get { return gameObject; } }

	#endregion

}
