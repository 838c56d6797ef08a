/*
 * Moves and rotates the attached camera in a fly-through style, using values it reads each frame
 * from an EditorInputInstance. Update first picks a CameraMode from the held mouse buttons and
 * Alt. It then raises OnCameraMove when the transform has changed. Movement and mouse-look are
 * applied only in LOOK mode.
 */
using UnityEngine;

namespace TeldaLin
{
	[RequireComponent(typeof(Camera))]
	public class EditorCamera : MonoBehaviour
	{
		Camera cam;

		CameraMode cameraMode;

		private Rect mouseCursorRect = new Rect(0, 0, CURSOR_ICON_SIZE, CURSOR_ICON_SIZE);
		private Rect screenCenterRect = new Rect(0, 0, CURSOR_ICON_SIZE, CURSOR_ICON_SIZE);
		private const int CURSOR_ICON_SIZE = 64;

		public delegate void OnCameraMoveEvent(EditorCamera cam);
		public delegate void OnCameraFinishMoveEvent(EditorCamera cam);
		public event OnCameraMoveEvent OnCameraMove;
		public event OnCameraFinishMoveEvent OnCameraFinishMove;

        public EditorInputInstance input;

        public Texture2D PanCursor;
		public Texture2D OrbitCursor;
		public Texture2D LookCursor;

		public void AddOnCameraMoveDelegate(OnCameraMoveEvent del)
		{
			// Combining with a null delegate yields del itself, so both branches end with del
			// subscribed.
			if(OnCameraMove == null)
			{
				OnCameraMove = del;
			} else
			{
				OnCameraMove += del;
			}
		}

		// Start is called before the first frame update
		void Start()
		{
			// RequireComponent guarantees a Camera here, and cam is first needed in the LOOK
			// branch of Update.
			cam = GetComponent<Camera>();
		}

		private void OnGUI()
		{
		}

		public float moveSpeedModifierFactor = 3;
		public float moveSpeed = 2;
		public float rotateSpeed = 45f;
		// Update is called once per frame
		void Update()
		{
			if(input != null)
            {
				// Right click wins over middle click, which wins over Alt, and each raw value
				// counts as held above 0.5. With input null, cameraMode keeps its last value.
				if(input.rawRightClick > 0.5f)
                {
					cameraMode = CameraMode.LOOK;
                }
				else if (input.rawMiddleClick > 0.5f)
                {
					cameraMode = CameraMode.PAN;
                }
                else if (input.rawAlt > 0.5f)
                {
					cameraMode = CameraMode.ORBIT;
				}
                else
                {
					cameraMode = CameraMode.NONE;
                }
			}
			if (transform.hasChanged)
			{
				if(OnCameraMove != null)
				{
					OnCameraMove(this);
					// hasChanged is cleared only when a listener exists, so with none it stays set
					// and the event fires on the first frame a listener is present.
					transform.hasChanged = false;
				}
			}
            
            if (input != null && cameraMode == CameraMode.LOOK )
            {
				float moveSpeed = this.moveSpeed;
                if (input.rawShift > 0.5f)
                {
					// With the defaults, 2 × 3 gives 6 units per second while Shift is held.
					moveSpeed *= moveSpeedModifierFactor;
                }
				// Sideways and forward input is rotated into camera space, while the Q/E term
				// moves along world Y wherever the camera looks.
				cam.transform.position += cam.transform.rotation * (new Vector3(input.rawLeftRight * moveSpeed * Time.deltaTime, 0, input.rawUpDown * moveSpeed * Time.deltaTime))
					+ new Vector3(0, (-input.rawQ + input.rawE) * moveSpeed * Time.deltaTime);

				Vector3 rotation = cam.transform.localEulerAngles;
				// localEulerAngles reports pitch in 0..360, so 350 becomes -10 here; without this
				// step the clamp below would snap a slight upward look to 90.
				if (rotation.x > 180)
					rotation.x -= 360;

				rotation.x += -input.mouseMoveEvent.delta.y * rotateSpeed * Time.deltaTime;
				rotation.y += input.mouseMoveEvent.delta.x * rotateSpeed * Time.deltaTime;

				rotation.x = Mathf.Clamp(rotation.x, -90, 90);
				cam.transform.localEulerAngles = rotation;
			}
		}

		private void FixedUpdate()
		{

		}
	}
}
