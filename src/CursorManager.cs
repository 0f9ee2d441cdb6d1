/*
 * Picks the mouse cursor texture and hotspot from whichever input controls have registered a wish.
 * Each registration is kept in a dictionary keyed by CursorControl, and the registered control
 * with the lowest enum value decides the cursor, so ForceDefault outranks Mouseover. Init must run
 * first, because it records the texture sizes that the hotspot math uses.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Extensions.UnityEngine;

public class CursorManager : MonoBehaviour
{
	public enum CursorState { Default, Right, RightDown, Down, LeftDown, Left, LeftUp, Up, RightUp, 
		Pan, Rotate, Minimap, Mouseover, None }
	public enum CursorControl { ForceDefault, MinimapPanMiddleButton, MinimapPanLeftButton, CamPan, 
		CamRotate, EdgeScroll, Mouseover, Count }

	public CursorMode cursorMode;

	[ SerializeField ]
	Texture2D _defaultCursor = null;

	[ SerializeField ]
	Texture2D _mouseoverCursor = null;
	
	[ SerializeField ]
	Texture2D _rightCursor = null;
	
	[ SerializeField ]
	Texture2D _rightDownCursor = null;
	
	[ SerializeField ]
	Texture2D _downCursor = null;
	
	[ SerializeField ]
	Texture2D _leftDownCursor = null;
	
	[ SerializeField ]
    Texture2D _leftCursor = null;
	
	[ SerializeField ]
	Texture2D _leftUpCursor = null;
	
	[ SerializeField ]
	Texture2D _upCursor = null;
	
	[ SerializeField ]
	Texture2D _rightUpCursor = null;
	
	[ SerializeField ]
	Texture2D _panCursor = null;
	
	[ SerializeField ]
	Texture2D _rotateCursor = null;
	
	[ SerializeField ]
	Texture2D _minimapCursor = null;

	/// <summary>
	/// Holds one requested state per control. It is empty when nothing is registered, and then the
	/// cursor falls back to Default.
	/// </summary>
	Dictionary<CursorControl, CursorState> callerDict = new Dictionary<CursorControl, CursorState>();

	/// <summary>
	/// These are filled by Init and stay zero until then, so any hotspot based on them would be
	/// (0,0).
	/// </summary>
	Vector2 _arrowCursorSize = Vector2.zero;
	Vector2 _panCursorSize = Vector2.zero;
	Vector2 _rotateCursorSize = Vector2.zero;
	Vector2 _minimapCursorSize = Vector2.zero;

	/// <summary>
	/// Starts as None so the first real state is never skipped by the same-state check.
	/// </summary>
	CursorState cursorState = CursorState.None;

	public void Init() {
		// Every arrow hotspot is computed from the right-arrow texture's size, so all arrow
		// textures are expected to match it.
		this._arrowCursorSize = new Vector2( _rightCursor.width, _rightCursor.height );
		this._panCursorSize = new Vector2( _panCursor.width, _panCursor.height );
		this._rotateCursorSize = new Vector2( _rotateCursor.width, _rotateCursor.height );
		this._minimapCursorSize = new Vector2( _minimapCursor.width, _minimapCursor.height );
		this.SetCursor( CursorState.Default );
	}

	/// <summary>
	/// Turns a state into a texture and a hotspot on that texture's edge or center. For example, a
	/// 32x32 Right arrow gets a hotspot of (32,16), and Down gets (16,32). None has no case and
	/// changes nothing.
	/// </summary>
	void SetCursor( CursorState state ) {
		switch( state ) {
			case CursorState.Default:
				SetCursor( CursorState.Default, this._defaultCursor, Vector2.one * 2f, this.cursorMode );
				break;
			case CursorState.Mouseover:
				SetCursor( CursorState.Mouseover, this._mouseoverCursor, Vector2.one * 2f, this.cursorMode );
				break;
			case CursorState.Pan:
				SetCursor( CursorState.Pan, this._panCursor, new Vector2( 0.5f * this._panCursorSize.x, 0.5f * this._panCursorSize.y ), this.cursorMode );
				break;
			case CursorState.Rotate:
				SetCursor( CursorState.Rotate, this._rotateCursor, new Vector2( 0.5f * this._rotateCursorSize.x, 0.5f * this._rotateCursorSize.y ), this.cursorMode );
				break;
			case CursorState.Minimap:
				SetCursor( CursorState.Minimap, this._minimapCursor, new Vector2( 0.5f * this._minimapCursorSize.x, 0.5f * this._minimapCursorSize.y ), this.cursorMode );
				break;
			case CursorState.Right:
				SetCursor( CursorState.Right, this._rightCursor, new Vector2( this._arrowCursorSize.x, 0.5f * this._arrowCursorSize.y ), this.cursorMode );
				break;
			case CursorState.RightDown:
				SetCursor( CursorState.RightDown, this._rightDownCursor, new Vector2( this._arrowCursorSize.x, this._arrowCursorSize.y ), this.cursorMode );
				break;
			case CursorState.Down:
				SetCursor( CursorState.Down, this._downCursor, new Vector2( 0.5f * this._arrowCursorSize.x, this._arrowCursorSize.y ), this.cursorMode );
				break;
			case CursorState.LeftDown:
				SetCursor( CursorState.LeftDown, this._leftDownCursor, new Vector2( 0, this._arrowCursorSize.y ), this.cursorMode );
				break;
			case CursorState.Left:
                SetCursor( CursorState.Left, this._leftCursor, new Vector2( 0, 0.5f * this._arrowCursorSize.y ), this.cursorMode );
				break;
			case CursorState.LeftUp:
				SetCursor( CursorState.LeftUp, this._leftUpCursor, Vector2.zero, this.cursorMode );
				break;
			case CursorState.Up:
				SetCursor( CursorState.Up, this._upCursor, new Vector2( 0.5f * this._arrowCursorSize.x, 0 ), this.cursorMode );
				break;
			case CursorState.RightUp:
				SetCursor( CursorState.RightUp, this._rightUpCursor, new Vector2( this._arrowCursorSize.x, 0 ), this.cursorMode );
				break;
		}
	}

	/// <summary>
	/// Skips the Cursor.SetCursor call when the state is unchanged, which avoids resetting the
	/// cursor every frame.
	/// </summary>
	void SetCursor( CursorState state, Texture2D tex, Vector2 point, CursorMode mode ) {
		if( this.cursorState == state ) {
			return;
		}
		this.cursorState = state;
		Cursor.SetCursor( tex, point, mode );
	}

	/// <summary>
	/// If the control already holds this state, the method returns without re-evaluating. A new
	/// request may not show at all, because a lower-numbered control can still own the cursor.
	/// </summary>
	public void RegisterControl( CursorControl cc, CursorState cs ) {
		if ( this.callerDict.ContainsKey( cc ) ) {
			if ( this.callerDict[ cc ] == cs ) {
				return;
			} else {
				this.callerDict[ cc ] = cs;
			}
		} else {
			this.callerDict.Add( cc, cs );
		}

		// Scans in enum order and applies the first registered control's state, which makes enum
		// order the priority order.
		for( int i = 0; i < (int)CursorControl.Count; i++ ) {
			if ( this.callerDict.ContainsKey( (CursorControl)i ) ) {
				this.SetCursor( this.callerDict[ (CursorControl)i ] );
				break;
			}
		}
	}

	/// <summary>
	/// Must be run with StartCoroutine. It yields one frame per count before removing the control,
	/// and a count of 0 or less removes it on the first step.
	/// </summary>
	public IEnumerator DeregisterControlWithDelay( CursorControl cc, int frames ) {
		for( int i = 0; i < frames; i++ ) {
			yield return null;
		}
		DeregisterControl( cc );
	}

	/// <summary>
	/// Removing a control that is not registered does nothing. Otherwise the next control by
	/// priority takes over, or Default is shown if none remain.
	/// </summary>
	public void DeregisterControl( CursorControl cc ) {
		if ( this.callerDict.ContainsKey( cc ) ) {
			this.callerDict.Remove( cc );
		} else {
			return;
		}

		if ( this.callerDict.Count == 0 ) {
			this.SetCursor( CursorState.Default );
			return;
		}
		
		for( int i = 0; i < (int)CursorControl.Count; i++ ) {
			if ( this.callerDict.ContainsKey( (CursorControl)i ) ) {
				this.SetCursor( this.callerDict[ (CursorControl)i ] );
				break;
			}
		}
	}
}
