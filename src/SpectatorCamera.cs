/*
 * Free-fly camera that moves and turns its parent transform from keyboard and mouse input.
 * OnEnable shows and unlocks the cursor, resets the speed to 80 and marks the spectator type as
 * selected. Each Update, skipped while a save or load is running, adjusts baseSpeed with the
 * scroll wheel or keypad, sums held direction keys through CheckMove, and rotates while the right
 * mouse button is held. LateUpdate then runs the inherited CheckCameraActivation, also only
 * outside saving and loading.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class SpectatorCamera : BaseCamera
{
	public float baseSpeed = 80f;

	public float speedChangeStep = 20f;

	public bool allowMovement = true;

	public bool allowRotation = true;

	public KeyCode forwardButton = KeyCode.W;

	public KeyCode backwardButton = KeyCode.S;

	public KeyCode rightButton = KeyCode.D;

	public KeyCode leftButton = KeyCode.A;

	public KeyCode straightUpButton = KeyCode.Q;

	public KeyCode straightDownButton = KeyCode.E;

	public KeyCode supersonicspeedButton = KeyCode.LeftShift;

	public float cursorSensitivity = 0.925f;

	public bool cursorHideAllowed = true;

	public KeyCode cursorHideButton = KeyCode.C;

	private float currentSpeed;

	private bool moving;

	private void Awake()
	{
		// These starting fields are inherited from BaseCamera.
		lastEulerAngles = new Vector3(0f, 90f, 0f);
		lastCamPos = new Vector3(0f, 100f, 0f);
	}

	private void OnEnable()
	{
		Cursor.visible = true;
		Cursor.lockState = CursorLockMode.None;
		baseSpeed = 80f;
		selectedCameraType = CameraType.Spectator;
	}

	private void Update()
	{
		if (GameLogic.isLoadingSaving)
		{
			return;
		}
		if (Input.GetKeyDown(KeyCode.KeypadPlus) || Input.GetAxis("Mouse ScrollWheel") > 0f)
		{
			// Speed moves in steps of speedChangeStep (20 by default) and stays within 0 to 500.
			baseSpeed = Mathf.Min(500f, baseSpeed + speedChangeStep);
		}
		if (Input.GetKeyDown(KeyCode.KeypadMinus) || Input.GetAxis("Mouse ScrollWheel") < 0f)
		{
			baseSpeed = Mathf.Max(0f, baseSpeed - speedChangeStep);
		}
		if (allowMovement)
		{
			Vector3 deltaPosition = Vector3.zero;
			currentSpeed = baseSpeed;
			if (Input.GetKey(supersonicspeedButton))
			{
				// Holding the boost key multiplies speed by five, so the default 80 becomes 400
				// units per second.
				currentSpeed *= 5f;
			}
			// Reset each frame; CheckMove sets it again when any direction key is held.
			moving = false;
			// The parent's axes carry the pitch applied below, so forward movement follows the
			// view up and down as well, while Q and E always use world vertical.
			CheckMove(forwardButton, ref deltaPosition, base.transform.parent.forward);
			CheckMove(backwardButton, ref deltaPosition, -base.transform.parent.forward);
			CheckMove(rightButton, ref deltaPosition, base.transform.parent.right);
			CheckMove(leftButton, ref deltaPosition, -base.transform.parent.right);
			CheckMove(straightUpButton, ref deltaPosition, Vector3.up);
			CheckMove(straightDownButton, ref deltaPosition, Vector3.down);
			if (moving)
			{
				// deltaPosition is a plain sum of unit vectors: opposite keys cancel, and two
				// perpendicular keys give a length of about 1.41.
				base.transform.parent.position += deltaPosition * currentSpeed * Time.deltaTime;
			}
		}
		if (allowRotation && Input.GetMouseButton(1))
		{
			Vector3 eulerAngles = base.transform.parent.eulerAngles;
			// The Lerp reduces to the angle plus offset times deltaTime. Mouse Y 0.1 at
			// sensitivity 0.925 and 0.016 s turns about 0.53 degrees.
			eulerAngles.x = Mathf.Lerp(eulerAngles.x, eulerAngles.x - Input.GetAxis("Mouse Y") * 359f * cursorSensitivity, Time.deltaTime);
			eulerAngles.y = Mathf.Lerp(eulerAngles.y, eulerAngles.y + Input.GetAxis("Mouse X") * 359f * cursorSensitivity, Time.deltaTime);
			base.transform.parent.eulerAngles = eulerAngles;
		}
		// The toggle needs cursorHideButton pressed while the inherited enableButtonAlt is held.
		if (Input.GetKeyDown(cursorHideButton) && Input.GetKey(enableButtonAlt) && cursorHideAllowed)
		{
			Cursor.visible = !Cursor.visible;
		}
	}

	private void LateUpdate()
	{
		if (!GameLogic.isLoadingSaving)
		{
			CheckCameraActivation();
		}
	}

	/// <summary>
	/// Only adds to the shared deltaPosition and moving; Update applies the movement once after all
	/// six keys are checked.
	/// </summary>
	private void CheckMove(KeyCode keyCode, ref Vector3 deltaPosition, Vector3 directionVector)
	{
		if (Input.GetKey(keyCode))
		{
			moving = true;
			deltaPosition += directionVector;
		}
	}
}
