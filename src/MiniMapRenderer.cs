/*
 * Draws every mini map marker as one quad in a single dynamic mesh; Init also places the mini map
 * camera, background, fog plane and camera frustum over the level boundary. Each marker owns a
 * slot in parallel arrays, grouped into contiguous layers in EArrayOffset order, each layer
 * keeping its static slots before its dynamic ones, with the bounds in _layerUnitOffsetArray.
 * ShowIcon and the Set methods move slots through CorrectPositionInArray and SwapIcons, and
 * callers address icons by the returned handle. InternalLateUpdate, called per frame after Init,
 * rewrites quad corners, adds edge arrows for off-screen warnings, hides spare slots and uploads
 * changed arrays.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

/// <summary>
/// Renders icons on the mini map.
/// </summary>
public class MiniMapRenderer: MonoBehaviour{
	
	/// <summary>
	/// Each value is used as a row index into _AtlasUVMapping, so the inspector array must list its
	/// atlas corners in this same order.
	/// </summary>
	public enum EMiniMapIcon{
		STRUCTURE,
		FLYING_STRUCTURE,
		ENEMY,
		HIVE,
		LAIR,
		WARNING,
		METEOR_IMPACT,
		VIGILANT,
		STRUCTURE_INDICATOR,
		USABLE_RESOURCE,
		USABLE_MINING,
		COLLECTABLE_RESOURCE,
		COLLECTABLE_MINING,
		ARROW_UP,
		ARROW_DOWN,
		ARROW_LEFT,
		ARROW_RIGHT,
		
		INFLUENCE,
		INFLUENCE_SMALL,
		INFLUENCE_BIG
		
	}
	
	/// <summary>
	/// Layers of the slot arrays, in slot order: layer 0 takes the lowest slots and each next layer
	/// starts where the previous one ends. The row count of _layerUnitOffsetArray comes from this
	/// enum, and the last value is the layer that new and removed icons pass through.
	/// </summary>
	public enum EArrayOffset{
		BUILDING,
		FIXYCOIL,
		TOWER,
		RESOURCE,
		LAIR,
		HIVE,
		FLYING_STRUCTURE,
		ENEMY,
		VIGILANT,
		WARNING,
		HIVE_WARNING,
		METEOR_IMPACT,
		STRUCTURE_INDICATOR
	}
	
	/// <summary>
	/// Handle handed out by ShowIcon. index is the icon's current slot and is rewritten by
	/// SwapIcons whenever the slot moves; ArrayOffset is its current layer and isDynamic says
	/// whether it sits in the layer's dynamic part. The wrapper object belongs to a slot, so after
	/// RemoveIcon the same object is handed out again by a later ShowIcon and the old handle must
	/// not be used.
	/// </summary>
	private class IndexWrapper{
		public int index;
		public int ArrayOffset;
		public bool isDynamic;
	}
	
	/// <summary>
	/// Atlas texture coordinates for the four quad corners of one icon type, copied into
	/// _UVMappingArray by Init in the order bottom left, bottom right, top left, top right.
	/// </summary>
	[Serializable]
	private class UVMapping {
		[HideInInspector]
		public string inspectorName;
		public Vector2 bottomLeft = Vector2.zero, bottomRight = Vector2.zero, topLeft = Vector2.zero, topRight = Vector2.zero;
	}
	
	#region CONSTANTS
	
	/// <summary>
	/// Initial slot capacity and the number of slots added by each IncreaseArraySize call; every
	/// slot is one quad of 4 vertices and 6 triangle indices.
	/// </summary>
	private const int ARRAY_SIZE = 200;
	
	/// <summary>
	/// Heights added to _offsetY: the frustum sits 1 above the background, shown icons 2 above, and
	/// hidden icons 100 below it.
	/// </summary>
	private const int CAMERA_FRUSTUM_OFFSET = 1;
	private const int HIDDEN_OFFSET = -100;
	private const int ICON_OFFSET = 2;
	
	#endregion
	
	#region UNITY ATTRIBUTES
	
	[SerializeField]
	private Camera _MiniMapCamera;
	[SerializeField]
	private MeshRenderer _MiniMapBackground;
	[SerializeField]
	private MeshRenderer _MiniMapFog;
	[SerializeField]
	private MeshFilter _MiniMapIcons;
	[SerializeField]
	private MiniMapCameraFrustum _CameraFrustum;
	
	[Tooltip("Atlas UV mapping for icons.")]
	[SerializeField]
	private UVMapping[] _AtlasUVMapping;
	
	[Tooltip("Base Y offset of all icons and mini map camera.")]
	[SerializeField]
	private float _offsetY = -300;
	
	/// <summary>
	/// Multiplier applied by CreateIcon to the clamped radius of every layer without its own rule
	/// (not warnings, meteor, vigilant or structure indicator).
	/// </summary>
	[SerializeField]
	private float _iconScale = 1.2f;
	[Tooltip("Minimum radius of the icon in meters.")]
	[SerializeField]
	private float _minIconRadius = 10.0f;
	[Tooltip("By what amount the size of all icons is multiplied by when the mini map is zoomed out (ICONS ARE ALREADY SCALED BY THE ZOOM AMOUNT!!!)")]
	[SerializeField]
	private float _zoomOutScaleMultiplier = 1f;

	
	
	//Meteor
	[Header("Meteor Icon")]
	[SerializeField]
	private AnimationCurve _meteorIconAnimationCurve = new AnimationCurve(new Keyframe(0,0), new Keyframe(1,1));
	/// <summary>
	/// Both meteor multipliers are blended by _miniMapNormalizedZoom: the zoom-in value at 0, the
	/// zoom-out value at 1.
	/// </summary>
	[SerializeField]
	private float _meteorIconZoomInMultiplier = 1.1f;
	[SerializeField]
	private float _meteorIconZoomOutMultiplier = 1.1f;

	/// <summary>
	/// Applied whenever ShowIcon is given the METEOR_IMPACT icon type, replacing the caller's
	/// color.
	/// </summary>
	[SerializeField]
	private Color _MeteorIconColor = Color.white;
	
	//Warning
	[Header("Warning Icon")]
	[SerializeField]
	private AnimationCurve _warningIconAnimationCurve = new AnimationCurve(new Keyframe(0,1), new Keyframe(1,1.4f), new Keyframe(2,1));
	/// <summary>
	/// Blended by _miniMapNormalizedZoom like the meteor multipliers and applied on top of the
	/// warning curve value each frame.
	/// </summary>
	[SerializeField]
	private float _warningIconZoomInMultiplier = 1.1f;
	[SerializeField]
	private float _warningIconZoomOutMultiplier = 1.1f;
	[Tooltip("Radius in meters.")]
	[SerializeField]
	private float _warningIconSize = 30;
	/// <summary>
	/// Lifetime in seconds used by ShowWarning(Transform); ShowWarningLong uses the long value
	/// below.
	/// </summary>
	[SerializeField]
	private float _warningIconDuration = 4;
	[SerializeField]
	private float _warningIconDurationLong = 8;

	//Vigilant Range
	[Header("Vigilant Range Icon")]
	[SerializeField]
	private float _vigilantRangeIconScale = 1.05f;

	//Structure Indicator
	[Header("Structure Indicator Icon")]
	[SerializeField]
	private float _indicatorIconZoomInSize = 30;
	/// <summary>
	/// The indicator's half-size in meters is its remaining radius (1 down to 0) times a blend of
	/// the zoom-in and zoom-out sizes by normalized zoom.
	/// </summary>
	[SerializeField]
	private float _indicatorIconZoomOutSize = 30;
	/// <summary>
	/// Seconds for an indicator to shrink from radius 1 to 0, after which it is removed.
	/// </summary>
	[SerializeField]
	private float _indicatorIconDuration = 1;

	/// <summary>
	/// Applied whenever ShowIcon is given the STRUCTURE_INDICATOR icon type, replacing the caller's
	/// color.
	/// </summary>
	[SerializeField]
	private Color _IndicatorIconColor = Color.white;



	//Offscreen arrow
	[Header("Offscreen Arrow Icon")]
	[SerializeField]
	private AnimationCurve _arrowIconAnimationCurve = new AnimationCurve(new Keyframe(0,1), new Keyframe(1,1.4f), new Keyframe(2,1));
	/// <summary>
	/// Multiplied each frame by the arrow curve and by _currentMiniMapScale, so the arrow shrinks
	/// as the mini map zooms in.
	/// </summary>
	[Tooltip("Radius in meters when minimap is fully zoomed out.")]
	[SerializeField]
	private float _arrowIconSize = 30;

	/// <summary>
	/// Written into all four corners of every arrow quad by CreateArrow.
	/// </summary>
	[SerializeField]
	private Color _ArrowIconColor = Color.yellow;
	
	/// <summary>
	/// Also scaled by _currentMiniMapScale; it pulls the arrow inward from the mini map edge.
	/// </summary>
	[Tooltip("Arrow offset from the edge when the minimap is fully zoomed out.")]
	[SerializeField]
	private float _arrowIconEdgeOffset = 18;
	
	#endregion
	
	#region PRIVATE MEMBERS
	
	/// <summary>
	/// Parallel slot arrays: vertex, UV and color arrays hold 4 entries per slot, the triangle
	/// array 6, and the transform, radius, wrapper and stationary position arrays 1. SwapIcons must
	/// exchange every one of them so a slot stays consistent.
	/// </summary>
	private Vector3[] _VertexArray;
	private Vector2[] _UVArray;
	private int[] _TriangleArray;
	private Transform[] _UnitArray;
	private float[] _UnitRadiusArray;
	/// <summary>
	/// Atlas corners indexed [icon type, corner], corners in the order bottom left, bottom right,
	/// top left, top right.
	/// </summary>
	private Vector2[,] _UVMappingArray;
	private IndexWrapper[] _IndexArray;
	private Color[] _ColorArray;
	private Vector3[] _StationaryPositionArray;
	
	/// <summary>
	/// Per layer, [layer, 0] is the first dynamic slot and [layer, 1] is one past the layer's last
	/// slot; the layer starts at [layer - 1, 1], or 0 for the first layer. Slots from the start up
	/// to [layer, 0] are static. [last layer, 1] is the count of used slots. Example: rows (2, 3)
	/// then (5, 5) mean layer 0 has static slots 0 to 1 and dynamic slot 2, and layer 1 has static
	/// slots 3 to 4.
	/// </summary>
	private int[,] _layerUnitOffsetArray;
	
	private Mesh _Mesh;
	
	/// <summary>
	/// Set when arrays are changed so that InternalLateUpdate uploads only what changed; the
	/// triangle flag forces a full rebuild after the arrays grow.
	/// </summary>
	private bool _dirtyUVArray = false;
	private bool _dirtyTriangleArray = false;
	private bool _dirtyColorArray = false;
	private bool _isInitialized = false;
	
	/// <summary>
	/// Alternates 0 and 1 each frame so that the dynamic parts of the default and vigilant layers
	/// refresh every second slot per frame, each half on alternate frames.
	/// </summary>
	private int _updateIndexOffset = 0; 
	
	
	private GameLevelData _LevelData;
	
	/// <summary>
	/// _zoomInMiniMapScale is the scale at full zoom in; ChangeZoom derives the normalized zoom (0
	/// zoomed in, 1 zoomed out) and the icon zoom scale from the current scale.
	/// </summary>
	private float _zoomInMiniMapScale;
	private float _currentMiniMapScale;
	private float _miniMapNormalizedZoom;
	private float _zoomScale;
	private bool _zoomScaleChanged = false;
	/// <summary>
	/// Tracks which background texture is applied so ChangeMiniMapImage only swaps on a change.
	/// </summary>
	private bool _smallMinimapTexture;
	
	/// <summary>
	/// Per layer visibility; chooses between the shown and hidden height when icons of the layer
	/// are placed.
	/// </summary>
	private bool[] _OffsetShownArray;
	
	/// <summary>
	/// Meteor icons share one timer, looped over the curve's last key time.
	/// </summary>
	private float _meteorAnimationDuration;
	private float _meteorAlertAnimationTime;
	
	/// <summary>
	/// Warning icons, hive warnings and edge arrows share one timer, looped over the warning
	/// curve's last key time.
	/// </summary>
	private float _warningAnimationDuration;
	private float _warningAlertAnimationTime;
	#endregion
	
	
	#region METHODS
	
	/// <summary>
	/// Init the specified NavigationManager, LevelData.
	/// </summary>
	/// <param name='Navigation'>
	/// Used to get the size of the terrain from.
	/// </param>
	/// <param name='LevelData'>
	/// Holds the boundary for projecting points and getting zoom ratio.
	/// </param>
	public void Init(NavigationManager Navigation, GameLevelData LevelData, RtsCamera Camera, FogManager fogManager){
		
		// Runs once; later calls and calls without a navigation manager return without changes.
		if( _isInitialized || Navigation == null ) return;
		
		_isInitialized = true;
		
		_LevelData = LevelData;
		// Example: a zoom ratio of 4 gives a zoomed-in scale of 0.25, which ChangeZoom uses as the
		// lower end of its range.
		_zoomInMiniMapScale = 1f/_LevelData.miniMapZoomRatio;
		
		// Each animation duration is the time of the curve's last key, so the default warning
		// curve with keys at 0, 1 and 2 loops every 2 seconds.
		_meteorAnimationDuration = _meteorIconAnimationCurve.keys[_meteorIconAnimationCurve.length - 1].time;
		_warningAnimationDuration = _warningIconAnimationCurve.keys[_warningIconAnimationCurve.length - 1].time;

		_MiniMapCamera.orthographicSize = (_LevelData.levelBoundary.rect.width * 0.5f); // Half the boundary width (height of the camera view is orthographic size * 2)
			
		_MiniMapCamera.transform.position = new Vector3(_LevelData.levelBoundary.position.x, _offsetY + 20f, _LevelData.levelBoundary.position.z); // Position camera above LevelData.levelBoundary.rect; keep offset channel free for renderers

		_MiniMapBackground.transform.localScale = new Vector3(_LevelData.levelBoundary.rect.width, _LevelData.levelBoundary.rect.height, 1);   // Scale MiniMap background
		_MiniMapBackground.transform.position = new Vector3(_LevelData.levelBoundary.position.x, _offsetY, _LevelData.levelBoundary.position.z); // Position MiniMap background

		_MiniMapBackground.material.mainTexture = _LevelData.miniMapSmallPicture; // Apply texture to MiniMap material
		_smallMinimapTexture = true;
		
		// The fog plane is sized to the whole terrain, not to the level boundary, but centered on
		// the boundary.
		_MiniMapFog.transform.localScale = new Vector3(Navigation.terrainSize.x, Navigation.terrainSize.z, 1);// Scale MiniMapFog background
		_MiniMapFog.transform.position = new Vector3(_LevelData.levelBoundary.position.x, _offsetY + 1, _LevelData.levelBoundary.position.z); // Position MiniMapFog background
		// sharedMaterial changes the material asset used by every renderer sharing it, unlike the
		// background which uses its own material instance.
		_MiniMapFog.sharedMaterial.mainTexture = fogManager.FogOfWarTexture; // Add the fog
		fogManager.OnFogOfWarTextureChanged += this.OnFogOfWarTextureChanged_Handler;
		
		//enable fog when necessary
		_MiniMapFog.gameObject.SetActive(false);
		// The fog plane stays off until OnGameStateChanged sees a game or final battle state.
		GameLogic.instance.OnGameStateChanged += OnGameStateChanged;
		
		
		// One row per EArrayOffset value with the bounds pair described on the field; all zero
		// means every layer is empty.
		_layerUnitOffsetArray = new int[Enum.GetValues(typeof(EArrayOffset)).Length, 2];
		_updateIndexOffset = 0;
		
		//Fill UV array
		_UVMappingArray = new Vector2[_AtlasUVMapping.Length, 4];
		// Flattens the inspector mapping so icon type and corner index the table directly.
		for(int i = 0; i < _AtlasUVMapping.Length; i++){
				
			_UVMappingArray[i, 0] = _AtlasUVMapping[i].bottomLeft;
			_UVMappingArray[i, 1] = _AtlasUVMapping[i].bottomRight;
			_UVMappingArray[i, 2] = _AtlasUVMapping[i].topLeft;
			_UVMappingArray[i, 3] = _AtlasUVMapping[i].topRight;
				
		}
		
		//Vertex array
		_VertexArray = new Vector3[ARRAY_SIZE * 4];
		// Every spare slot starts 100 below the background height, so unused quads are not
		// visible.
		Vector3 hide = new Vector3(0, _offsetY + HIDDEN_OFFSET, 0);
		for(int i = 0; i < _VertexArray.Length; i++){
			_VertexArray[i] = hide;
		}
		
		//UV array
		_UVArray = new Vector2[ARRAY_SIZE * 4];
		
		//Triangle array
		_TriangleArray = new int[ARRAY_SIZE * 6];
		int i2 = 0, index, secondIndex;
		// Each quad k uses vertices 4k to 4k+3 laid out bottom left, bottom right, top left, top
		// right, and is split into triangles (0,2,1) and (1,2,3). Example: quad 3 writes indices
		// 18 to 23 as 12, 14, 13, 13, 14, 15.
		while( i2 < ARRAY_SIZE ){  
			
			index = i2 * 6;
			secondIndex = i2 * 4;
			
			// first triangle
			_TriangleArray[index] = secondIndex;
			_TriangleArray[index + 1] = secondIndex + 2;
			_TriangleArray[index + 2] = secondIndex + 1;
			
			// second triangle
			_TriangleArray[index + 3] = secondIndex + 1;
			_TriangleArray[index + 4] = secondIndex + 2;
			_TriangleArray[index + 5] = secondIndex + 3;
			
			++i2;
		}
		
		_UnitArray = new Transform[ARRAY_SIZE];
		
		_UnitRadiusArray = new float[ARRAY_SIZE];
		
		// One wrapper object per slot, its index equal to the slot; ShowIcon hands out the wrapper
		// of the first free slot.
		_IndexArray = new IndexWrapper[ARRAY_SIZE];
		for(i2 = 0; i2 < _IndexArray.Length; i2++){
			_IndexArray[i2] = new IndexWrapper();
			_IndexArray[i2].index = i2;
		}
		
		//Color array
		_ColorArray = new Color[ARRAY_SIZE * 4];
		for(int i = 0; i < _ColorArray.Length; i++){
			_ColorArray[i] = Color.white;
		}
		
		_StationaryPositionArray = new Vector3[ARRAY_SIZE];
		for(int i = 0; i < _StationaryPositionArray.Length; i++){
			_StationaryPositionArray[i] = Vector3.zero;
		}
		
		// All layers start visible.
		_OffsetShownArray = new bool[Enum.GetValues(typeof(EArrayOffset)).Length];
		for(int i = 0; i < _OffsetShownArray.Length; i++){
			_OffsetShownArray[i] = true;
		}
		

		// MarkDynamic hints that the vertices will be rewritten every frame.
		_Mesh = new Mesh();
		_Mesh.MarkDynamic();
		_Mesh.vertices = _VertexArray;
		_Mesh.uv = _UVArray;
		_Mesh.triangles = _TriangleArray;
		// The bounds are set explicitly, centered on the mini map camera and spanning its
		// orthographic half-size horizontally, rather than computed from the vertices.
		Bounds bounds = new Bounds();
		bounds.center = _MiniMapCamera.transform.position;
		bounds.extents = new Vector3(_MiniMapCamera.orthographicSize, 10, _MiniMapCamera.orthographicSize);
		_Mesh.bounds = bounds;
		
		_MiniMapIcons.mesh = _Mesh;
		
		// Note: Camera Frustum Object on MiniMap slightly offset along Y-axis to mitigate z-buffer flickering 
		_CameraFrustum.Init(Camera, _MiniMapCamera,_offsetY + CAMERA_FRUSTUM_OFFSET);
	}
	
	/// <summary>
	/// Per-frame update; minimapBounds holds the visible area in world units as (min x, min z, max
	/// x, max z). The order matters: icon quads are placed first, arrows are written into the slots
	/// just after the used ones, then every later slot is hidden before the mesh upload.
	/// </summary>
	public void InternalLateUpdate(Vector4 minimapBounds)
	{
		// One delta time is used by every timer in this frame.
		var deltaTime = Time.deltaTime;
		
		#region Update Camera Frustrum
		_CameraFrustum.UpdateCameraFrustrum();
		#endregion
		
		#region Update Moving Icons
		
		//minimap bounds
		float minimapWidth = (minimapBounds.z - minimapBounds.x) / 2;
		// These are half-extents. Example: bounds (0, 0, 200, 100) give half-width 100,
		// half-height 50 and center (100, 50).
		float minimapHeight = (minimapBounds.w - minimapBounds.y) / 2;
		
		Vector2 minimapCenter = new Vector2(minimapBounds.x + minimapWidth, minimapBounds.y + minimapHeight);
		
		
		Vector3 pos;
		float size;
		int i;
		
		
		// Static icons of the regular layers are not refreshed per frame, so a zoom change must
		// rescale them once here; the skipped layers either ignore zoom or are recomputed every
		// frame below.
		if(_zoomScaleChanged){
			_zoomScaleChanged = false;
			//update all regular icons
			for(int nextOffset = 0; nextOffset < _layerUnitOffsetArray.GetLength(0); nextOffset++){
				
				//skip special cases
				switch(nextOffset){
				case (int)EArrayOffset.VIGILANT:
				case (int)EArrayOffset.WARNING:
				case (int)EArrayOffset.HIVE_WARNING:
				case (int)EArrayOffset.METEOR_IMPACT:
				case (int)EArrayOffset.STRUCTURE_INDICATOR:
					continue;
				}

				// Static part only: from the layer start to the first dynamic slot, using the
				// position saved when the icon became static.
				for(int index = (nextOffset == 0 ? 0 : _layerUnitOffsetArray[nextOffset - 1, 1]); index < _layerUnitOffsetArray[nextOffset, 0]; index ++){
					
					i = index * 4;
					
					//read stationary position
					pos = _StationaryPositionArray[index];
					
					//might have changed
					size = _UnitRadiusArray[index] * _zoomScale;
					
					_VertexArray[i].x = pos.x - size;
					_VertexArray[i].z = pos.z - size;
						
					_VertexArray[i + 1].x = pos.x + size;
					_VertexArray[i + 1].z = _VertexArray[i].z;
					
					_VertexArray[i + 2].x = _VertexArray[i].x;
					_VertexArray[i + 2].z = pos.z + size;
						
					_VertexArray[i + 3].x = _VertexArray[i + 1].x;
					_VertexArray[i + 3].z = _VertexArray[i + 2].z;
				}
			}
		}
		
		// Per-layer refresh; only x and z are rewritten, so the height chosen for visibility stays
		// as set.
		for(int nextOffset = 0; nextOffset < _layerUnitOffsetArray.GetLength(0); nextOffset++){
			switch(nextOffset){
				
			case (int)EArrayOffset.VIGILANT:
				
				// Dynamic vigilant icons follow their transforms at every second slot per frame;
				// static vigilant icons never move here since zoom does not change their size.
				for(int index = _layerUnitOffsetArray[nextOffset, 0] + _updateIndexOffset; index < _layerUnitOffsetArray[nextOffset, 1]; index += 2){
					pos = _UnitArray[index].position;
					
					//vigilant is not affected by zoom scale
					size = _UnitRadiusArray[index];
					
					i = index * 4;
				
					_VertexArray[i].x = pos.x - size;
					_VertexArray[i].z = pos.z - size;
						
					_VertexArray[i + 1].x = pos.x + size;
					_VertexArray[i + 1].z = _VertexArray[i].z;
					
					_VertexArray[i + 2].x = _VertexArray[i].x;
					_VertexArray[i + 2].z = pos.z + size;
						
					_VertexArray[i + 3].x = _VertexArray[i + 1].x;
					_VertexArray[i + 3].z = _VertexArray[i + 2].z;
				}
				break;
				
			case (int)EArrayOffset.STRUCTURE_INDICATOR:

				// Covers the whole layer, static and dynamic, all read from the saved stationary
				// positions.
				for(int index = (nextOffset == 0 ? 0 : _layerUnitOffsetArray[nextOffset - 1, 1]); index < _layerUnitOffsetArray[nextOffset, 1]; index ++){
					
					//read stationary position
					pos = _StationaryPositionArray[index];
					
					//might have changed
					bool wasShrinking = _UnitRadiusArray[index] > 0;
					// The radius is a countdown from 1. Example: with a duration of 1 second and
					// 0.016 seconds per frame, it reaches 0 after about 63 frames and then stays
					// clamped at 0.
					_UnitRadiusArray[index] -= deltaTime / _indicatorIconDuration;
					if( _UnitRadiusArray[index] <= 0)
					{
						_UnitRadiusArray[index] = 0;
						// With a delay of 0, removal waits through any loading or saving first.
						// This loop keeps seeing a radius of 0 each frame until then, but it
						// starts the coroutine only once.
						if( wasShrinking )
							StartCoroutine(HideAfterDelay(_IndexArray[index], 0));
					}
					
					
					// Example: radius 0.5 with zoom-in size 30, zoom-out size 60 and normalized
					// zoom 0.5 gives a half-size of 0.5 * 45 = 22.5.
					size = _UnitRadiusArray[index] * 
						(_indicatorIconZoomInSize + (_indicatorIconZoomOutSize - _indicatorIconZoomInSize) * _miniMapNormalizedZoom );

					i = index * 4;
					
					_VertexArray[i].x = pos.x - size;
					_VertexArray[i].z = pos.z - size;
						
					_VertexArray[i + 1].x = pos.x + size;
					_VertexArray[i + 1].z = _VertexArray[i].z;
					
					_VertexArray[i + 2].x = _VertexArray[i].x;
					_VertexArray[i + 2].z = pos.z + size;
						
					_VertexArray[i + 3].x = _VertexArray[i + 1].x;
					_VertexArray[i + 3].z = _VertexArray[i + 2].z;
					
				}
				break;
				
			case (int)EArrayOffset.METEOR_IMPACT:
				
				// One shared timer for all meteor icons, reset to 0 after the curve's last key
				// time and also by each new meteor icon in ShowIcon.
				_meteorAlertAnimationTime += deltaTime;
				if(_meteorAlertAnimationTime > _meteorAnimationDuration)
				{
					_meteorAlertAnimationTime = 0;
				}
				
				//for dynamic icons
				for(int index = (nextOffset == 0 ? 0 : _layerUnitOffsetArray[nextOffset - 1, 1]); index < _layerUnitOffsetArray[nextOffset, 1]; index ++){
					
					//read stationary position
					pos = _StationaryPositionArray[index];
					
					//might have changed
					size = _UnitRadiusArray[index] * _meteorIconAnimationCurve.Evaluate(_meteorAlertAnimationTime);
					// Example: radius 12, curve value 0.5 and both multipliers 1.1 give a
					// half-size of 12 * 0.5 * 1.1 = 6.6.
					size *= _meteorIconZoomInMultiplier + 
						(_meteorIconZoomOutMultiplier - _meteorIconZoomInMultiplier ) * _miniMapNormalizedZoom ;

					i = index * 4;
					
					_VertexArray[i].x = pos.x - size;
					_VertexArray[i].z = pos.z - size;
						
					_VertexArray[i + 1].x = pos.x + size;
					_VertexArray[i + 1].z = _VertexArray[i].z;
					
					_VertexArray[i + 2].x = _VertexArray[i].x;
					_VertexArray[i + 2].z = pos.z + size;
						
					_VertexArray[i + 3].x = _VertexArray[i + 1].x;
					_VertexArray[i + 3].z = _VertexArray[i + 2].z;
				}
				
				break;
				
			case (int)EArrayOffset.WARNING:
			case (int)EArrayOffset.HIVE_WARNING:
				
				//the animation time advances once per frame, on the warning layer
				if(nextOffset == (int)EArrayOffset.WARNING)
				{
					_warningAlertAnimationTime += deltaTime;
					if(_warningAlertAnimationTime > _warningAnimationDuration)
					{
						_warningAlertAnimationTime = 0;
					}
				}
				
				// Computed once per layer and shared by all its icons. The first loop places every
				// slot of the layer at its saved position; the second then overwrites the dynamic
				// slots with live transform positions every frame.
				float multiplier = _warningIconAnimationCurve.Evaluate(_warningAlertAnimationTime);
				multiplier *= _warningIconZoomInMultiplier + 
						(_warningIconZoomOutMultiplier - _warningIconZoomInMultiplier ) * _miniMapNormalizedZoom ;

				//for dynamic icons
				for(int index = (nextOffset == 0 ? 0 : _layerUnitOffsetArray[nextOffset - 1, 1]); index < _layerUnitOffsetArray[nextOffset, 1]; index ++){
					
					pos = _StationaryPositionArray[index];

					size = _UnitRadiusArray[index] * multiplier;

					i = index * 4;
					
					_VertexArray[i].x = pos.x - size;
					_VertexArray[i].z = pos.z - size;
						
					_VertexArray[i + 1].x = pos.x + size;
					_VertexArray[i + 1].z = _VertexArray[i].z;
					
					_VertexArray[i + 2].x = _VertexArray[i].x;
					_VertexArray[i + 2].z = pos.z + size;
						
					_VertexArray[i + 3].x = _VertexArray[i + 1].x;
					_VertexArray[i + 3].z = _VertexArray[i + 2].z;
				}
				
				// Dynamic warnings are refreshed every frame, not every second frame as in the
				// default layers.
				for(int index = _layerUnitOffsetArray[nextOffset, 0]; index < _layerUnitOffsetArray[nextOffset, 1]; index ++){
					
					//read stationary position
					pos = _UnitArray[index].position;

					size = _UnitRadiusArray[index] * multiplier;

					i = index * 4;
					
					_VertexArray[i].x = pos.x - size;
					_VertexArray[i].z = pos.z - size;
					
					_VertexArray[i + 1].x = pos.x + size;
					_VertexArray[i + 1].z = _VertexArray[i].z;
					
					_VertexArray[i + 2].x = _VertexArray[i].x;
					_VertexArray[i + 2].z = pos.z + size;
					
					_VertexArray[i + 3].x = _VertexArray[i + 1].x;
					_VertexArray[i + 3].z = _VertexArray[i + 2].z;
				}
				break;
					
			// Regular layers: dynamic icons follow their transforms, scaled by the zoom scale,
			// starting at the first dynamic slot plus the alternating offset and stepping by 2.
			default:

				//for dynamic icons, update only dynamic icons
				for(int index = _layerUnitOffsetArray[nextOffset, 0] + _updateIndexOffset; index < _layerUnitOffsetArray[nextOffset, 1]; index += 2){
					
					//read stationary position
					pos = _UnitArray[index].position;

					size = _UnitRadiusArray[index] * _zoomScale;

					i = index * 4;
				
					_VertexArray[i].x = pos.x - size;
					_VertexArray[i].z = pos.z - size;
						
					_VertexArray[i + 1].x = pos.x + size;
					_VertexArray[i + 1].z = _VertexArray[i].z;
					
					_VertexArray[i + 2].x = _VertexArray[i].x;
					_VertexArray[i + 2].z = pos.z + size;
						
					_VertexArray[i + 3].x = _VertexArray[i + 1].x;
					_VertexArray[i + 3].z = _VertexArray[i + 2].z;
				}
				
				break;
			}
		}
		
		#endregion
		
		#region draw arrows for units outside screen
		
		// Arrows are written right after the last used slot, so they never overwrite a live icon.
		int nr_of_icons_to_skip = _layerUnitOffsetArray[_layerUnitOffsetArray.GetLength(0) -1, 1];
		
		// No arrows once the mini map is almost fully zoomed out.
		if(_miniMapNormalizedZoom < 0.99f)
		{
			Vector2 direction;
			
			Vector2 edgeCorrection;
			float colinearRatio;
			EMiniMapIcon icon;
			
			// Arrows pulse with the shared warning timer. Example: size 30, curve value 1.4 and
			// scale 0.5 give a half-size of 21.
			size = _arrowIconSize * _arrowIconAnimationCurve.Evaluate(_warningAlertAnimationTime) * _currentMiniMapScale;
			
			// Each warning layer slot gets an arrow when its position lies outside minimapBounds;
			// static slots use the saved position, dynamic ones the transform.
			float edgeOffset = _arrowIconEdgeOffset * _currentMiniMapScale;
			
			
			//issue an arrow only for warning type indicator, might become generic in the future
			int nextOffset = (int)EArrayOffset.WARNING;
			
			//for dynamic stationary icons
			for(int index = (nextOffset == 0 ? 0 : _layerUnitOffsetArray[nextOffset - 1, 1]); index < _layerUnitOffsetArray[nextOffset, 1]; index ++){
							
				//read stationary position
				pos = index < _layerUnitOffsetArray[nextOffset, 0] ? _StationaryPositionArray[index] : _UnitArray[index].position;
				
				//is the icon inside minimap manually?
				if(pos.x >= minimapBounds.x && pos.x <= minimapBounds.z && 
					pos.z >= minimapBounds.y && pos.z <= minimapBounds.w) continue;

				//determine minimap edge intersection point as follows:
				
				//determine the distance from the object to the center of the minimap
				direction = new Vector2(pos.x - minimapCenter.x, pos.z - minimapCenter.y);
				
				edgeCorrection = Vector2.zero;
				
				//clamp according the closest rectangle side
				//(y coordinates are inverted)
				if( Mathf.Abs(direction.x) > Mathf.Abs(direction.y) ) 
				{
					// The point is pulled back along its direction from the center so it lands
					// edgeOffset inside the chosen edge. Example: half-width 100, edge offset 10,
					// direction (300, 60): ratio (300 - 90) / 300 = 0.7, correction (-210, -42),
					// leaving (90, 18) from the center.
					if(direction.x > 0)
					{
						//right side
						icon = EMiniMapIcon.ARROW_RIGHT;
						
						//determine deviation from the correct value:
						colinearRatio =  (direction.x - (minimapWidth - edgeOffset)) / direction.x; 

						//scale the vector with the colineartiy ratio:
						edgeCorrection = direction * -colinearRatio;
					}
					else
					{
						//left side
						icon = EMiniMapIcon.ARROW_LEFT;
						
						//determine deviation from the correct value:
						colinearRatio =  (direction.x + (minimapWidth - edgeOffset)) / direction.x; 

						//scale the vector with the colineartiy ratio:
						edgeCorrection = direction * -colinearRatio;
					}
				}
				else
				{
					// The side is chosen by the larger of the two raw offsets, then the same ratio
					// is applied against the half-height.
					if(direction.y > 0)
					{
						//top side
						icon = EMiniMapIcon.ARROW_UP;
						
						//determine deviation from the correct value:
						colinearRatio =  (direction.y - (minimapHeight - edgeOffset)) / direction.y; 

						//scale the vector with the colineartiy ratio:
						edgeCorrection = direction * -colinearRatio;
					}
					else
					{
						//bottom side
						icon = EMiniMapIcon.ARROW_DOWN;
						
						//determine deviation from the correct value:
						colinearRatio =  (direction.y + (minimapHeight - edgeOffset)) / direction.y; 

						//scale the vector with the colineartiy ratio:
						edgeCorrection = direction * -colinearRatio;
					}
				}
				
				//correct the vector
				pos.x += edgeCorrection.x;
				pos.z += edgeCorrection.y;
				
				// CreateArrow grows the arrays if this slot is past capacity.
				CreateArrow(size, pos, nr_of_icons_to_skip, icon);

				// Each arrow takes the next slot, so the first slot hidden below is just after the
				// last arrow.
				nr_of_icons_to_skip++;	


			}
		}
		
		#endregion
		
		//move the rest of the icons outside the screen
		float hideOffsetY = _offsetY + HIDDEN_OFFSET;
		
		// Slot indices are in vertex units here, four per slot. Example: 50 used slots and 3
		// arrows start the loop at vertex 212.
		int capacityOfStationaryIcons = _UnitArray.Length * 4; 
		int numberOfUsedIconSlots = nr_of_icons_to_skip * 4;
		
		//algorithm goes through all the remaining icon slots and checks 
		//if the icon position is already corrected.
		//among icons are located:
		//* spare icons
		//* out of minimap icons(arrows, either already corrected or not)
		for(i = numberOfUsedIconSlots; i < capacityOfStationaryIcons; i += 4)
		{
			// A slot is written only once after it drops out of use, since its first vertex
			// already carries the hidden height after that.
			if(_VertexArray[i].y == hideOffsetY) continue;
			
			//change the ordinate of all vertices of the icon
			_VertexArray[i].y = hideOffsetY; 
			_VertexArray[i + 1].y = hideOffsetY; 
			_VertexArray[i + 2].y = hideOffsetY; 
			_VertexArray[i + 3].y = hideOffsetY;
		}
		
		// Flips between 0 and 1.
		_updateIndexOffset++;
		if(_updateIndexOffset > 1){
			_updateIndexOffset = 0;
		}

		// After growth every array has a new length, so the mesh is cleared and all arrays are
		// assigned again; the triangle branch also covers pending UV and color changes.
		if(_dirtyTriangleArray)
		{
			//clear?
			_Mesh.Clear();
			_Mesh.vertices = _VertexArray;
			_Mesh.uv = _UVArray;
			_Mesh.colors = _ColorArray;
			_Mesh.triangles = _TriangleArray;
			_dirtyTriangleArray = false;
			_dirtyColorArray = false;
			_dirtyUVArray = false;
		}
		else if(_dirtyUVArray)
		{
			// Vertices are assigned in every branch because icon positions change each frame.
			_Mesh.vertices = _VertexArray;
			_Mesh.uv = _UVArray;
			if(_dirtyColorArray)
			{
				_Mesh.colors = _ColorArray;
				_dirtyColorArray = false;
			}
			_dirtyUVArray = false;
		}
		else if(_dirtyColorArray)
		{
			_Mesh.vertices = _VertexArray;
			_Mesh.colors = _ColorArray;
			_dirtyColorArray = false;
		}
		else
		{
			// No data changed other than positions.
			_Mesh.vertices = _VertexArray;
		}
	}

	/// <summary>
	/// Returns the frustum component's own vertex array as it stands.
	/// </summary>
	public Vector3[] GetFrustumWorldPositions()
	{
		return _CameraFrustum.VertexArray;
	}
	
	#region Icons
	
	/// <summary>
	/// Uses white, though ShowIcon still replaces it for the structure indicator and meteor icon
	/// types.
	/// </summary>
	public object ShowIcon(Transform Trans, float radius, EMiniMapIcon Icon, EArrayOffset ArrayOffset, bool isDynamic){
		return ShowIcon(Trans, radius, Icon, ArrayOffset, isDynamic, Color.white);
	}
	
	///<param name="radius"> radius in world units, will set radius in minimap morphology</param>
	public object ShowIcon(Transform Trans, float radius, EMiniMapIcon Icon, EArrayOffset ArrayOffset, bool isDynamic, Color IconColor){
		
		// A new meteor icon restarts the shared meteor timer, so all meteor icons pulse from the
		// start again.
		if(ArrayOffset == EArrayOffset.METEOR_IMPACT)
			_meteorAlertAnimationTime = 0;
		
		// The new icon goes into the first free slot, [last layer, 1]; the arrays grow first when
		// that slot is past capacity.
		int last = _layerUnitOffsetArray.GetLength(0);
		
		if(_layerUnitOffsetArray[last - 1, 1] >= _UnitArray.Length)
		{
			IncreaseArraySize();
		}
		
		// The choice is made by icon type, not by layer.
		if(Icon == EMiniMapIcon.STRUCTURE_INDICATOR)
		{
			IconColor = _IndicatorIconColor;
		}
		else if(Icon == EMiniMapIcon.METEOR_IMPACT)
		{
			IconColor = _MeteorIconColor;
		}
		
		CreateIcon(Trans, radius, Icon, ArrayOffset, _layerUnitOffsetArray[last - 1, 1], IconColor);
		
		// The wrapper is marked as sitting in a virtual layer past the last one and as static, so
		// CorrectPositionInArray first takes it into the last layer and then moves it down layer
		// by layer to the requested one.
		IndexWrapper wrapper = _IndexArray[_layerUnitOffsetArray[last - 1, 1] ];
		wrapper.isDynamic = false; //set at the end
		wrapper.ArrayOffset = last;
		
		if( !isDynamic )
		{
			// Saved before the move; SwapIcons carries the stationary position with the slot.
			_StationaryPositionArray[wrapper.index] = _UnitArray[wrapper.index].position;
		}

		//end!
		CorrectPositionInArray( wrapper, (int)ArrayOffset, isDynamic );
		
		// Callers keep this handle for the Set methods and RemoveIcon.
		return wrapper;
	}

	/// <summary>
	/// The icon is removed after lifetime seconds, and later if loading or saving is in progress at
	/// that point.
	/// </summary>
	public void FireAndForgetIcon(Transform Trans, float radius, EMiniMapIcon Icon, EArrayOffset ArrayOffset, bool isDynamic, float lifetime = 3)
	{
		var index = ShowIcon( Trans, radius, Icon, ArrayOffset, isDynamic );
		StartCoroutine( HideAfterDelay(index, lifetime) );
	}

	public void ShowWarning(Transform Trans) {
		FireAndForgetIcon(Trans, _warningIconSize, EMiniMapIcon.WARNING, EArrayOffset.WARNING, false, _warningIconDuration);
	}

	public void ShowWarningLong(Transform Trans) {
		FireAndForgetIcon(Trans, _warningIconSize, EMiniMapIcon.WARNING, EArrayOffset.WARNING, false, _warningIconDurationLong);
	}

	/// <summary>
	/// A zero or negative duration only logs a warning and shows nothing.
	/// </summary>
	public void ShowWarning(Transform Trans, float duration){
		if(duration <= 0) {
			Log.Warning("Show mini map warning called with non positive duration: " + duration);
			return;
		}
		FireAndForgetIcon(Trans, _warningIconSize, EMiniMapIcon.WARNING, EArrayOffset.WARNING, false, duration);
	}

	/// <summary>
	/// Returns the handle; the warning stays until RemoveIcon is called with it.
	/// </summary>
	public object ShowPermanentWarning(Transform Trans, bool isDynamic = false) {
		return this.ShowIcon(Trans, _warningIconSize, EMiniMapIcon.WARNING, EArrayOffset.WARNING, isDynamic);
	}

	/// <summary>
	/// Handles that are not IndexWrapper objects, including null, are ignored.
	/// </summary>
	public void RemoveIcon(object Index){
		
		IndexWrapper wrapper = Index as IndexWrapper;
		if( wrapper != null){
			
			// Moving the icon into the last layer as a dynamic slot lets it be swapped with the
			// very last used slot, so no other layer's bounds change.
			CorrectPositionInArray( wrapper, _layerUnitOffsetArray.GetLength(0) - 1, true);
			
			SwapIcons( wrapper.index, _layerUnitOffsetArray[_layerUnitOffsetArray.GetLength(0) - 1, 1] - 1 );
			// The wrapper index now points at the last used slot after the swap; that slot is
			// hidden and the used count drops by one.
			HideIcon(wrapper.index);
			
			_layerUnitOffsetArray[_layerUnitOffsetArray.GetLength(0) - 1, 1]--;
		}
		
	}
	
	/// <summary>
	/// Keeps the icon's static or dynamic state and then sets its height from the new layer's
	/// visibility.
	/// </summary>
	public void SetArrayOffset(object Index, EArrayOffset Offset){
		
		IndexWrapper wrapper = Index as IndexWrapper;
		if( wrapper != null){
			
			CorrectPositionInArray( wrapper, (int)Offset, wrapper.isDynamic);
			
			int arrayIndex = wrapper.index * 4;
			float height = _offsetY + (_OffsetShownArray[(int)Offset] ? ICON_OFFSET : HIDDEN_OFFSET);
			_VertexArray[arrayIndex].y = height; 
			_VertexArray[arrayIndex + 1].y = height; 
			_VertexArray[arrayIndex + 2].y = height; 
			_VertexArray[arrayIndex + 3].y = height; 
		}
	}
	
	/// <summary>
	/// Becoming static snapshots the transform's current position, which then stays fixed until the
	/// icon is made static again.
	/// </summary>
	public void SetDynamic(object Index, bool isDynamic){
		
		IndexWrapper wrapper = Index as IndexWrapper;
		if( wrapper != null){
			
			//freshly static?
			if( isDynamic == false )
			{
				_StationaryPositionArray[wrapper.index] = _UnitArray[wrapper.index].position;
			}
			
			CorrectPositionInArray( wrapper , wrapper.ArrayOffset, isDynamic);
		}
	}

	/// <summary>
	/// Only UVs change; the next upload sends them.
	/// </summary>
	public void SetIcon(object Index, EMiniMapIcon Icon){
		

		IndexWrapper wrapper = Index as IndexWrapper;
		if( wrapper != null){
			
			int arrayIndex = wrapper.index * 4;

			_UVArray[arrayIndex].x = _UVMappingArray[(int)Icon, 0].x;
			_UVArray[arrayIndex].y = _UVMappingArray[(int)Icon, 0].y;
						
			_UVArray[arrayIndex + 1].x = _UVMappingArray[(int)Icon, 1].x;
			_UVArray[arrayIndex + 1].y = _UVMappingArray[(int)Icon, 1].y;
			
			_UVArray[arrayIndex + 2].x = _UVMappingArray[(int)Icon, 2].x;
			_UVArray[arrayIndex + 2].y = _UVMappingArray[(int)Icon, 2].y;
			
			_UVArray[arrayIndex + 3].x = _UVMappingArray[(int)Icon, 3].x;
			_UVArray[arrayIndex + 3].y = _UVMappingArray[(int)Icon, 3].y;

			_dirtyUVArray = true;
		}
	}
	
	/// <summary>
	/// One color paints all four corners; four colors go to bottom left, bottom right, top left and
	/// top right in that order. Any other count changes no color.
	/// </summary>
	public void SetColor(object Index, params Color[] ColorArray){
		IndexWrapper wrapper = Index as IndexWrapper;
		if(wrapper != null){
			
			int index = wrapper.index * 4;
			
			if(ColorArray.Length == 1){
				if(_ColorArray[index] != ColorArray[0])
				{
					_ColorArray[index] = ColorArray[0];
					_dirtyColorArray = true;
				}
				if(_ColorArray[index + 1] != ColorArray[0])
				{
					_ColorArray[index + 1] = ColorArray[0];
					_dirtyColorArray = true;
				}
				if(_ColorArray[index + 2] != ColorArray[0])
				{
					_ColorArray[index + 2] = ColorArray[0];
					_dirtyColorArray = true;
				}
				if(_ColorArray[index + 3] != ColorArray[0])
				{
					_ColorArray[index + 3] = ColorArray[0];
					_dirtyColorArray = true;
				}
			}else if(ColorArray.Length == 4){
				if(_ColorArray[index] != ColorArray[0])
				{
					_ColorArray[index] = ColorArray[0];
					_dirtyColorArray = true;
				}
				if(_ColorArray[index + 1] != ColorArray[1])
				{
					_ColorArray[index + 1] = ColorArray[1];
					_dirtyColorArray = true;
				}
				if(_ColorArray[index + 2] != ColorArray[2])
				{
					_ColorArray[index + 2] = ColorArray[2];
					_dirtyColorArray = true;
				}
				if(_ColorArray[index + 3] != ColorArray[3])
				{
					_ColorArray[index + 3] = ColorArray[3];
					_dirtyColorArray = true;
				}
			}
			_dirtyColorArray = true;
		}
	}
	
	
	
	/// <summary>
	/// Uses the big picture when zoomed in and the small one otherwise, swapping textures only when
	/// the state changes.
	/// </summary>
	public void ChangeMiniMapImage(bool zoomedIn){
		if(zoomedIn && _smallMinimapTexture){
			_MiniMapBackground.material.mainTexture = _LevelData.miniMapBigPicture; // Apply texture to MiniMap material
			_smallMinimapTexture = false;
		}else if(!zoomedIn && !_smallMinimapTexture){
			_MiniMapBackground.material.mainTexture = _LevelData.miniMapSmallPicture; // Apply texture to MiniMap material
			_smallMinimapTexture = true;
		}

	}
	
	/// <summary>
	/// Only stores values; the static icons of regular layers are rescaled in the next
	/// InternalLateUpdate through _zoomScaleChanged.
	/// </summary>
	public void ChangeZoom(float currentMiniMapScale){
		_zoomScaleChanged = true;
		_currentMiniMapScale = currentMiniMapScale;
		// 0 at full zoom in, 1 at scale 1. Example: zoomed-in scale 0.25 and current scale 0.625
		// give (0.625 - 0.25) / 0.75 = 0.5.
		_miniMapNormalizedZoom = (currentMiniMapScale - _zoomInMiniMapScale)/(1 - _zoomInMiniMapScale);
		// Relative to full zoom in, so 0.625 / 0.25 = 2.5 in the example; with a zoom-out
		// multiplier of 1 the next line leaves it unchanged.
		_zoomScale = currentMiniMapScale/_zoomInMiniMapScale;
		_zoomScale = _zoomScale * (1 + _miniMapNormalizedZoom * ( _zoomOutScaleMultiplier - 1 ));
	}
	
	/// <summary>
	/// Only heights change, so a hidden layer keeps its x and z updates; icons created later read
	/// the same flag for their height.
	/// </summary>
	public void ShowOffset(bool show, EArrayOffset offset){
		if(_OffsetShownArray[(int)offset] == show)return;
		
		int _nextOffset = (int)offset;
		float newHeight = _offsetY + (show ? ICON_OFFSET : HIDDEN_OFFSET);
		for(int index = (_nextOffset == 0 ? 0 : _layerUnitOffsetArray[_nextOffset - 1, 1]); index < _layerUnitOffsetArray[_nextOffset, 1]; index ++){
				
			int _index = index * 4;
					
				_VertexArray[_index].y = newHeight;
				_VertexArray[_index + 1].y = newHeight;
				_VertexArray[_index + 2].y = newHeight;
				_VertexArray[_index + 3].y = newHeight;
		}
		_OffsetShownArray[_nextOffset] = show;
	}
	#endregion
	
	
	/// <summary>
	/// Only turns the fog on; no state turns it off again here.
	/// </summary>
	public void OnGameStateChanged(GameLogic logic, GameLogic.GameState state)
	{
		if(state == GameLogic.GameState.Game || state == GameLogic.GameState.FinalBattle)
			_MiniMapFog.gameObject.SetActive(true);
		
	}
	/// <summary>
	/// Correct the position of icon in array.
	/// </summary>
	/// <param name='Wrapper'>
	/// Wrapper that holds the icon.
	/// </param>
	/// <param name='newArrayOffset'>
	/// New array offset.
	/// </param>
	private void CorrectPositionInArray(IndexWrapper Wrapper, int newArrayOffset, bool newIsDynamic){
		
		//move to the closest layer
		while(Wrapper.ArrayOffset > newArrayOffset){
			
			//first move dynamic icon to static icons, this needs to happen to keep the safe range contiguous
			if(Wrapper.isDynamic){
				// Moving down one layer: a dynamic icon first swaps into the layer's first dynamic
				// slot and joins the static part, then swaps into the layer's first slot, which
				// becomes the last slot of the layer below as a dynamic icon. Each step costs at
				// most two swaps and keeps both layers split into static then dynamic.
				SwapIcons(Wrapper.index, _layerUnitOffsetArray[ Wrapper.ArrayOffset, 0 ]);
				Wrapper.index = _layerUnitOffsetArray[ Wrapper.ArrayOffset, 0 ];
				Wrapper.isDynamic = false;
				_layerUnitOffsetArray[ Wrapper.ArrayOffset, 0 ]++;
			}
			
			//now move to the end of closer layer
			SwapIcons(Wrapper.index, _layerUnitOffsetArray[ Wrapper.ArrayOffset - 1, 1 ]);
			Wrapper.index = _layerUnitOffsetArray[ Wrapper.ArrayOffset - 1, 1 ];
			Wrapper.isDynamic = true;
			_layerUnitOffsetArray[ Wrapper.ArrayOffset - 1, 1 ]++;
			
			Wrapper.ArrayOffset--;
		}
		
		// Moving up one layer mirrors the downward step: a static icon first becomes the last
		// static slot's dynamic neighbour, then swaps into the layer's last slot, which becomes
		// the first static slot of the next layer.
		while(Wrapper.ArrayOffset < newArrayOffset){
			
			if(!Wrapper.isDynamic){
				SwapIcons(Wrapper.index, _layerUnitOffsetArray[ Wrapper.ArrayOffset, 0 ] - 1);
				Wrapper.index = _layerUnitOffsetArray[ Wrapper.ArrayOffset, 0 ] - 1;
				Wrapper.isDynamic = true;
				_layerUnitOffsetArray[ Wrapper.ArrayOffset, 0 ]--;
			}
			
			SwapIcons(Wrapper.index, _layerUnitOffsetArray[ Wrapper.ArrayOffset, 1 ] - 1);
			Wrapper.index = _layerUnitOffsetArray[ Wrapper.ArrayOffset, 1 ] - 1;
			Wrapper.isDynamic = false;
			_layerUnitOffsetArray[ Wrapper.ArrayOffset, 1 ]--;
			
			Wrapper.ArrayOffset++;
		}
		
		//if not shifted from layer, determine if become dynamic or static now
		if(!Wrapper.isDynamic && newIsDynamic != false){
			// In the target layer, switching static to dynamic takes the last static slot and
			// moves the boundary back by one; dynamic to static takes the first dynamic slot and
			// moves the boundary forward.
			SwapIcons(Wrapper.index, _layerUnitOffsetArray[ Wrapper.ArrayOffset, 0 ] - 1);
			Wrapper.index = _layerUnitOffsetArray[ Wrapper.ArrayOffset, 0 ] - 1;
			Wrapper.isDynamic = true;
			_layerUnitOffsetArray[ Wrapper.ArrayOffset, 0 ]--;
		}else if(Wrapper.isDynamic && !newIsDynamic){
			SwapIcons(Wrapper.index, _layerUnitOffsetArray[ Wrapper.ArrayOffset, 0 ]);
			Wrapper.index = _layerUnitOffsetArray[ Wrapper.ArrayOffset, 0 ];
			Wrapper.isDynamic = false;
			_layerUnitOffsetArray[ Wrapper.ArrayOffset, 0 ]++;
		}
	}
	
	/// <summary>
	/// Swaps the icons at specific indexes
	/// </summary>
	/// <param name='fromIndex'>
	/// From index.
	/// </param>
	/// <param name='toIndex'>
	/// To index.
	/// </param>
	private void SwapIcons(int fromIndex, int toIndex){
		
		// Also avoids marking arrays dirty for a swap in place.
		if(fromIndex == toIndex) return;
		
		int _fromIndex = fromIndex * 4;
		int _toIndex = toIndex * 4;
		
		//switch vertices
		Vector3 _vector3Temp = _VertexArray[_toIndex];
		_VertexArray[_toIndex] = _VertexArray[_fromIndex];
		_VertexArray[_fromIndex] = _vector3Temp;
		
		_vector3Temp = _VertexArray[_toIndex + 1];
		_VertexArray[_toIndex + 1] = _VertexArray[_fromIndex + 1];
		_VertexArray[_fromIndex + 1] = _vector3Temp;
		
		_vector3Temp = _VertexArray[_toIndex + 2];
		_VertexArray[_toIndex + 2] = _VertexArray[_fromIndex + 2];
		_VertexArray[_fromIndex + 2] = _vector3Temp;
		
		_vector3Temp = _VertexArray[_toIndex + 3];
		_VertexArray[_toIndex + 3] = _VertexArray[_fromIndex + 3];
		_VertexArray[_fromIndex + 3] = _vector3Temp;
		
		//switch UVs
		Vector2 _vector2Temp = _UVArray[_toIndex];
		_UVArray[_toIndex] = _UVArray[_fromIndex];
		_UVArray[_fromIndex] = _vector2Temp;
		
		_vector2Temp = _UVArray[_toIndex + 1];
		_UVArray[_toIndex + 1] = _UVArray[_fromIndex + 1];
		_UVArray[_fromIndex + 1] = _vector2Temp;
		
		_vector2Temp = _UVArray[_toIndex + 2];
		_UVArray[_toIndex + 2] = _UVArray[_fromIndex + 2];
		_UVArray[_fromIndex + 2] = _vector2Temp;
		
		_vector2Temp = _UVArray[_toIndex + 3];
		_UVArray[_toIndex + 3] = _UVArray[_fromIndex + 3];
		_UVArray[_fromIndex + 3] = _vector2Temp;
		
		//switch colors
		Color _colorTemp = _ColorArray[_toIndex];
		_ColorArray[_toIndex] = _ColorArray[_fromIndex];
		_ColorArray[_fromIndex] = _colorTemp;
		
		_colorTemp = _ColorArray[_toIndex + 1];
		_ColorArray[_toIndex + 1] = _ColorArray[_fromIndex + 1];
		_ColorArray[_fromIndex + 1] = _colorTemp;
		
		_colorTemp = _ColorArray[_toIndex + 2];
		_ColorArray[_toIndex + 2] = _ColorArray[_fromIndex + 2];
		_ColorArray[_fromIndex + 2] = _colorTemp;
		
		_colorTemp = _ColorArray[_toIndex + 3];
		_ColorArray[_toIndex + 3] = _ColorArray[_fromIndex + 3];
		_ColorArray[_fromIndex + 3] = _colorTemp;
		
		//switch transform references
		Transform _Temp = _UnitArray[toIndex];
		_UnitArray[toIndex] = _UnitArray[fromIndex];
		_UnitArray[fromIndex] = _Temp;
		
		float _radiusTemp = _UnitRadiusArray[toIndex];
		_UnitRadiusArray[toIndex] = _UnitRadiusArray[fromIndex];
		_UnitRadiusArray[fromIndex] = _radiusTemp;
		
		//switch index references
		IndexWrapper _IndexWrapperTemp = _IndexArray[toIndex];
		_IndexArray[toIndex] = _IndexArray[fromIndex];
		_IndexArray[fromIndex] = _IndexWrapperTemp;
		// The two wrappers trade places and are given their new slots, which keeps every
		// outstanding handle pointing at its own icon.
		_IndexArray[toIndex].index = toIndex;
		_IndexArray[fromIndex].index = fromIndex;
		
		
		//switch stationary positions
		Vector3 _positionTemp = _StationaryPositionArray[toIndex];
		_StationaryPositionArray[toIndex] = _StationaryPositionArray[fromIndex];
		_StationaryPositionArray[fromIndex] = _positionTemp;
		
		//set change flags
		_dirtyColorArray = true;
		_dirtyUVArray = true;
	}
	
	/// <summary>
	/// Creates the icon in the array at specific index.
	/// </summary>
	/// <param name='Trans'>
	/// Transform holding the position of icon.
	/// </param>
	/// <param name='radius'>
	/// Radius.
	/// </param>
	/// <param name='Icon'>
	/// Icon uv coordinates.
	/// </param>
	/// <param name='ArrayOffset'>
	/// Array offset, based on EArrayOffset.
	/// </param>
	/// <param name='arrayPosition'>
	/// Index in the array.
	/// </param>
	private void CreateIcon(Transform Trans, float radius, EMiniMapIcon Icon, EArrayOffset ArrayOffset, int arrayPosition, Color IconColor){
		
		//clamp the radius
		_UnitRadiusArray[arrayPosition] = Mathf.Max(radius, _minIconRadius);
		//add scale
		switch(ArrayOffset)
		{
		// Warning and meteor sizes come from their curves each frame instead.
		case EArrayOffset.WARNING:
		case EArrayOffset.HIVE_WARNING:
		case EArrayOffset.METEOR_IMPACT:
			//added animation
			break;
		case EArrayOffset.VIGILANT:
			_UnitRadiusArray[arrayPosition] *= _vigilantRangeIconScale;
			break;
		case EArrayOffset.STRUCTURE_INDICATOR:
			// The indicator radius is a countdown from 1 to 0, replacing the clamped radius.
			_UnitRadiusArray[arrayPosition] = 1.0f;
			break;
		default:
			// Example: radius 5 is clamped to a minimum of 10, then times 1.2 stores 12; with a
			// zoom scale of 2 the half-size below becomes 24.
			_UnitRadiusArray[arrayPosition] *= _iconScale;
			break;
		}
		
		int index = (arrayPosition * 4);
		float size = _UnitRadiusArray[arrayPosition];
		
		//update size with zoom scale as well
		switch(ArrayOffset)
		{
		case EArrayOffset.VIGILANT:
		case EArrayOffset.WARNING:
		case EArrayOffset.HIVE_WARNING:
		case EArrayOffset.METEOR_IMPACT:
		case EArrayOffset.STRUCTURE_INDICATOR:
			break;
		default:
			size *= _zoomScale;
			break;
		}
		
		Vector3 pos = Trans.position;
		// Hidden layers place the quad at the hidden height right away.
		float height = _offsetY + (_OffsetShownArray[(int)ArrayOffset] ? ICON_OFFSET : HIDDEN_OFFSET);
		
		_VertexArray[index].x = pos.x - size; 
		_VertexArray[index].y = height; 
		_VertexArray[index].z = pos.z - size; 
		
		_VertexArray[index + 1].x = pos.x + size; 
		_VertexArray[index + 1].y = height; 
		_VertexArray[index + 1].z = pos.z - size; 
		
		_VertexArray[index + 2].x = pos.x - size; 
		_VertexArray[index + 2].y = height; 
		_VertexArray[index + 2].z = pos.z + size; 
		
		_VertexArray[index + 3].x = pos.x + size; 
		_VertexArray[index + 3].y = height; 
		_VertexArray[index + 3].z = pos.z + size; 
		
		_UVArray[index].x = _UVMappingArray[(int)Icon, 0].x;
		_UVArray[index].y = _UVMappingArray[(int)Icon, 0].y;
					
		_UVArray[index + 1].x = _UVMappingArray[(int)Icon, 1].x;
		_UVArray[index + 1].y = _UVMappingArray[(int)Icon, 1].y;
		
		_UVArray[index + 2].x = _UVMappingArray[(int)Icon, 2].x;
		_UVArray[index + 2].y = _UVMappingArray[(int)Icon, 2].y;
		
		_UVArray[index + 3].x = _UVMappingArray[(int)Icon, 3].x;
		_UVArray[index + 3].y = _UVMappingArray[(int)Icon, 3].y;
		
		// The transform is read per frame only for dynamic slots; static slots use the saved
		// stationary position.
		_UnitArray[arrayPosition] = Trans;
		
		if(_ColorArray[index] != IconColor)
		{
			_ColorArray[index] = IconColor;
			_dirtyColorArray = true;
		}
		if(_ColorArray[index + 1] != IconColor)
		{
			_ColorArray[index + 1] = IconColor;
			_dirtyColorArray = true;
		}
		if(_ColorArray[index + 2] != IconColor)
		{
			_ColorArray[index + 2] = IconColor;
			_dirtyColorArray = true;
		}
		if(_ColorArray[index + 3] != IconColor)
		{
			_ColorArray[index + 3] = IconColor;
			_dirtyColorArray = true;
		}
		// UVs always change here, so the next upload includes them.
		_dirtyUVArray = true;
	}
	
	/// <summary>
	/// Hides the icon by moving outside the viewport's boundaries.
	/// </summary>
	/// <param name='arrayPosition'>
	/// Array position.
	/// </param>
	private void HideIcon(int arrayPosition){
		// Only the height changes; x and z keep their last values.
		int index = arrayPosition * 4;
		_VertexArray[index].y = _offsetY + HIDDEN_OFFSET; 
		_VertexArray[index + 1].y = _offsetY + HIDDEN_OFFSET; 
		_VertexArray[index + 2].y = _offsetY + HIDDEN_OFFSET; 
		_VertexArray[index + 3].y = _offsetY + HIDDEN_OFFSET;
		// Clearing the transform leaves the slot free for the next ShowIcon.
		_UnitArray[arrayPosition] = null;
	}
	
	/// <summary>
	/// Increases the array size by 200.
	/// </summary>
	private void IncreaseArraySize(){
		
		//Vertex Array
		Vector3[] _vector3Array = new Vector3[_VertexArray.Length + ARRAY_SIZE * 4];
		// Existing data is copied unchanged and new slots start hidden, white and with fresh
		// wrappers.
		Array.Copy(_VertexArray, _vector3Array, _VertexArray.Length);
			
		Vector3 hidden = new Vector3(0, _offsetY + HIDDEN_OFFSET, 0);
		for(int i = _VertexArray.Length; i < _vector3Array.Length; i++){
			_vector3Array[i] = hidden;
		}
		
		_VertexArray = _vector3Array;
		
		//UV Array
		Vector2[] _vector2Array = new Vector2[_UVArray.Length + ARRAY_SIZE * 4];
		Array.Copy(_UVArray, _vector2Array, _UVArray.Length);
		_UVArray = _vector2Array;
	
		//Triangle Array
		int[] _intArray = new int[_TriangleArray.Length + ARRAY_SIZE * 6];
		Array.Copy(_TriangleArray, _intArray, _TriangleArray.Length);
		// The new triangles continue the same per-quad pattern from the old quad count.
		for(int i = _TriangleArray.Length/6; i < _intArray.Length/6; i++){
			
			int index = i * 6;
			int secondIndex = i * 4;

			// first triangle
			_intArray[index] = secondIndex;
			_intArray[index + 1] = secondIndex + 2;
			_intArray[index + 2] = secondIndex + 1;
			
			// second triangle
			_intArray[index + 3] = secondIndex + 1;
			_intArray[index + 4] = secondIndex + 2;
			_intArray[index + 5] = secondIndex + 3;
		}
		
		_TriangleArray = _intArray;
		
		//Unit Array
		Transform[] _TransformArray = new Transform[_UnitArray.Length + ARRAY_SIZE];
		Array.Copy(_UnitArray, _TransformArray, _UnitArray.Length);
		_UnitArray = _TransformArray;
		
		//Unit Radius Array
		float[] _TempUnitRadiusArray = new float[_UnitRadiusArray.Length + ARRAY_SIZE];
		Array.Copy(_UnitRadiusArray, _TempUnitRadiusArray, _UnitRadiusArray.Length);
		_UnitRadiusArray = _TempUnitRadiusArray;
		
		//Index Array
		IndexWrapper[] _IndexWrapperArray = new IndexWrapper[_IndexArray.Length + ARRAY_SIZE];
		Array.Copy(_IndexArray, _IndexWrapperArray, _IndexArray.Length);
		for(int i = _IndexArray.Length; i < _IndexWrapperArray.Length; i++){
			_IndexWrapperArray[i] = new IndexWrapper();
			_IndexWrapperArray[i].index = i;
		}
		_IndexArray = _IndexWrapperArray;
		
		//Color Array
		Color[] _ColorArrayTemp = new Color[_ColorArray.Length + ARRAY_SIZE * 4];
		Array.Copy(_ColorArray, _ColorArrayTemp, _ColorArray.Length);
		for(int i = _ColorArray.Length; i < _ColorArrayTemp.Length; i++){
			_ColorArrayTemp[i] = Color.white;
		}
		_ColorArray = _ColorArrayTemp;
		
		//Stationary Position Array
		Vector3[] _Vector3ArrayTemp = new Vector3[_StationaryPositionArray.Length + ARRAY_SIZE];
		Array.Copy(_StationaryPositionArray, _Vector3ArrayTemp, _StationaryPositionArray.Length);
			for(int h = _StationaryPositionArray.Length; h < _Vector3ArrayTemp.Length; h++){
			_Vector3ArrayTemp[h] = Vector3.zero;
		}
		_StationaryPositionArray = _Vector3ArrayTemp;
		
		// The triangle flag makes the next InternalLateUpdate clear the mesh and assign all
		// arrays.
		_dirtyTriangleArray = true;
		_dirtyColorArray = true;
		_dirtyUVArray = true;
	}
	
	/// <summary>
	/// A zero delay waits only for loading or saving to finish before the removal.
	/// </summary>
	private IEnumerator HideAfterDelay(object IndexReference, float delay)
	{
		// After the delay the extra wait is added only if loading or saving is running at that
		// moment.
		if(delay > 0){
			// Wait before removing
			yield return new WaitForSeconds(delay);
			if(GameLogic.isLoadingSaving)
				yield return new WaitWhileLoadingSaving();
		}
		else
		{
			yield return new WaitWhileLoadingSaving();
		}
		RemoveIcon(IndexReference);
	}

	/// <summary>
	/// Creates an arrow in above stationary icons.
	/// </summary>
	/// <param name='radius'>
	/// Radius.
	/// </param>
	/// <param name='arrowPos'>
	/// Position of the arrow.
	/// </param>
	/// <param name='arrayPosition'>
	/// Index in the array.
	/// </param>
	/// <param name='Icon'>
	/// Icon uv coordinates.
	/// </param>
	private void CreateArrow(float radius, Vector3 arrowPos, int arrayPosition, EMiniMapIcon Icon){
		
		// Arrow slots lie after the used slots, so they can reach past capacity even when ShowIcon
		// did not grow the arrays.
		if(arrayPosition >= _UnitArray.Length){
			IncreaseArraySize();
		}
		
		int index = (arrayPosition * 4);
		float size = radius;
		
		Vector3 pos = arrowPos;
		// Arrows are always drawn at the shown height, whatever the layer visibility flags.
		float height = _offsetY + ICON_OFFSET;
		
		_VertexArray[index].x = pos.x - size; 
		_VertexArray[index].y = height; 
		_VertexArray[index].z = pos.z - size; 
		
		_VertexArray[index + 1].x = pos.x + size; 
		_VertexArray[index + 1].y = height; 
		_VertexArray[index + 1].z = pos.z - size; 
		
		_VertexArray[index + 2].x = pos.x - size; 
		_VertexArray[index + 2].y = height; 
		_VertexArray[index + 2].z = pos.z + size; 
		
		_VertexArray[index + 3].x = pos.x + size; 
		_VertexArray[index + 3].y = height; 
		_VertexArray[index + 3].z = pos.z + size; 
		
		_UVArray[index].x = _UVMappingArray[(int)Icon, 0].x;
		_UVArray[index].y = _UVMappingArray[(int)Icon, 0].y;
		
		_UVArray[index + 1].x = _UVMappingArray[(int)Icon, 1].x;
		_UVArray[index + 1].y = _UVMappingArray[(int)Icon, 1].y;
		
		_UVArray[index + 2].x = _UVMappingArray[(int)Icon, 2].x;
		_UVArray[index + 2].y = _UVMappingArray[(int)Icon, 2].y;
		
		_UVArray[index + 3].x = _UVMappingArray[(int)Icon, 3].x;
		_UVArray[index + 3].y = _UVMappingArray[(int)Icon, 3].y;
		
		if(_ColorArray[index] != _ArrowIconColor)
		{
			_ColorArray[index] = _ArrowIconColor;
			_dirtyColorArray = true;
		}
		if(_ColorArray[index + 1] != _ArrowIconColor)
		{
			_ColorArray[index + 1] = _ArrowIconColor;
			_dirtyColorArray = true;
		}
		if(_ColorArray[index + 2] != _ArrowIconColor)
		{
			_ColorArray[index + 2] = _ArrowIconColor;
			_dirtyColorArray = true;
		}
		if(_ColorArray[index + 3] != _ArrowIconColor)
		{
			_ColorArray[index + 3] = _ArrowIconColor;
			_dirtyColorArray = true;
		}
		_dirtyUVArray = true;
	}

	/// <summary>
	/// Reads the texture from the manager, not from the event argument.
	/// </summary>
	private void OnFogOfWarTextureChanged_Handler(FogManager fogManager, Texture2D texture)
	{
		_MiniMapFog.sharedMaterial.mainTexture = fogManager.FogOfWarTexture;
	}
	#endregion
}
