/*
 * Collects editor input from a PlayerInput. The public On* handlers receive InputAction callbacks
 * and store each action as one raw float or a pair of floats. Update turns those floats into
 * ButtonEvent, MoveEvent and DragEvent state once per frame. Other components, such as the editor
 * camera, read the raw fields and events directly. Only action maps named "Editor" are switched on
 * and off with this component.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace TeldaLin
{
	public class EditorInputInstance : MonoBehaviour
	{
		[SerializeField]
		public PlayerInput input;

		public MoveEvent mouseMoveEvent = new MoveEvent();
		public DragEvent mouseDragEvent = new DragEvent();
		public ButtonEvent mouseLeftEvent = new ButtonEvent();
		public ButtonEvent wEvent = new ButtonEvent();
		public ButtonEvent eEvent = new ButtonEvent();
		public ButtonEvent rEvent = new ButtonEvent();

		public ButtonEvent altLeftEvent = new ButtonEvent();
		public ButtonEvent shiftLeftEvent = new ButtonEvent();
		public ButtonEvent ctrlLeftEvent = new ButtonEvent();
		public ButtonEvent cEvent = new ButtonEvent();
		public ButtonEvent vEvent = new ButtonEvent();
		public ButtonEvent deleteEvent = new ButtonEvent();
		public ButtonEvent copyEvent = new ButtonEvent();
		public ButtonEvent pasteEvent = new ButtonEvent();

		public float rawUpDown = 0;
		public float rawLeftRight = 0;

		public float rawMouseX = 0;
		public float rawMouseY = 0;
		public float rawMouseDeltaX = 0;
		public float rawMouseDeltaY = 0;

		public float rawLeftClick = 0;
		public float rawMiddleClick = 0;
		public float rawRightClick = 0;

		public float rawScrollX = 0;
		public float rawScrollY = 0;

		public float rawQ = 0;
		public float rawW = 0;
		public float rawE = 0;
		public float rawR = 0;

		public float rawCtrl = 0;
		public float rawShift = 0;
		public float rawAlt = 0;

		public float rawC = 0;
		public float rawV = 0;
		public float rawDelete = 0;

		public void OnEnable()
        {
			if(input != null)
            {
                // Every map named "Editor" is enabled, and other maps are left as they are;
                // nothing happens while input is unassigned.
                foreach (var actionMap in input.actions . actionMaps)
                {
                    
                    if(actionMap.name == "Editor")
                    {
						actionMap.Enable();
                    }
                }
            }
		}

		public void OnDisable()
		{
			if (input != null)
			{
				foreach (var actionMap in input.actions.actionMaps)
				{

					if (actionMap.name == "Editor")
					{
						actionMap.Disable();
					}
				}
			}
		}

		// Start is called before the first frame update
		void Start()
		{

		}

		/// <summary>
		/// A float above 0.5 counts as pressed for every button event.
		/// </summary>
		void updateInput()
		{
			mouseLeftEvent.Update(rawLeftClick > 0.5f);
			// mouseLeftEvent is updated first so the drag event sees this frame's button state.
			mouseDragEvent.Update(mouseLeftEvent, new Vector2(rawMouseX, rawMouseY));
			mouseMoveEvent.Update(new Vector2(rawMouseX, rawMouseY));

			altLeftEvent.Update(rawAlt > 0.5f);
			shiftLeftEvent.Update(rawShift > 0.5f);
			ctrlLeftEvent.Update(rawCtrl > 0.5f);

			wEvent.Update(rawW > 0.5f);
			eEvent.Update(rawE > 0.5f);
			rEvent.Update(rawR > 0.5f);

			cEvent.Update(rawC > 0.5f);
			vEvent.Update(rawV > 0.5f);

			deleteEvent.Update(rawDelete > 0.5f);

			// Copy and paste need Ctrl held together with C or V; cEvent and vEvent still fire for
			// the same press.
			copyEvent.Update(rawC > 0.5f && rawCtrl > 0.5f);
			pasteEvent.Update(rawV > 0.5f && rawCtrl > 0.5f);
		}
		// Update is called once per frame
		void Update()
		{
			updateInput();
		}

		// raw functions
	
		void ButtonActionRaw(ref float value, InputAction.CallbackContext context)
		{
			// Stores the control's value in every callback phase, so the field follows partial or
			// analog presses as well as full ones.
			value = context.ReadValue<float>();

		}

		/// <summary>
		/// Turns a press into 1 on Performed and 0 on Canceled; Started and other phases leave the
		/// value unchanged.
		/// </summary>
		void ButtonAction(ref float value, InputAction.CallbackContext context)
		{
			switch (context.phase)
			{
				case (InputActionPhase.Performed):
					value = 1;
					break;
				case (InputActionPhase.Canceled):
					value = 0;
					break;
			}
		}
        void Vector2DAction(ref float x, ref float y, InputAction.CallbackContext context)
		{
			Vector2 vec = context.ReadValue<Vector2>();
			x = vec.x;
			y = vec.y;
		}

		// context functions

		public void OnNavigate(InputAction.CallbackContext context)
		{
			// The x component goes to rawLeftRight and y to rawUpDown, which the camera uses for
			// sideways and forward movement.
			Vector2DAction(ref rawLeftRight, ref rawUpDown, context);
		}
		public void OnMousePos(InputAction.CallbackContext context)
		{
			// The previous position is kept so the delta is the change between two successive
			// position callbacks; for example, 100 then 112 gives 12.
			float previousMouseX = rawMouseX;
			float previousMouseY = rawMouseY;
			Vector2DAction(ref rawMouseX, ref rawMouseY, context);
			rawMouseDeltaX = rawMouseX - previousMouseX;
			rawMouseDeltaY = rawMouseY - previousMouseY;
		}

		/// <summary>
		/// Unity sends OnPostRender to scripts on a camera's GameObject; where it runs, the deltas
		/// are cleared after each rendered frame so one movement is reported once.
		/// </summary>
		void OnPostRender()
        {
			rawMouseDeltaX = 0;
			rawMouseDeltaY = 0;
        }

		public void OnMouseDelta(InputAction.CallbackContext context)
		{
		}
		public void OnLeftClick(InputAction.CallbackContext context)
		{
			ButtonActionRaw(ref rawLeftClick, context);
		}
		public void OnMiddleClick(InputAction.CallbackContext context)
		{
			ButtonActionRaw(ref rawMiddleClick, context);
		}
		public void OnRightClick(InputAction.CallbackContext context)
		{
			ButtonActionRaw(ref rawRightClick, context);
		}
		public void OnScroll(InputAction.CallbackContext context)
		{
			Vector2DAction(ref rawScrollX, ref rawScrollY, context);
		}
		public void OnQ(InputAction.CallbackContext context)
		{
			ButtonAction(ref rawQ, context);
		}
		public void OnW(InputAction.CallbackContext context)
		{
			ButtonAction(ref rawW, context);
		}
		public void OnE(InputAction.CallbackContext context)
		{
			ButtonAction(ref rawE, context);
		}
		public void OnR(InputAction.CallbackContext context)
		{
			ButtonAction(ref rawR, context);
		}
		public void OnCtrl(InputAction.CallbackContext context)
		{
			ButtonAction(ref rawCtrl, context);
		}
		public void OnShift(InputAction.CallbackContext context)
		{
			ButtonAction(ref rawShift, context);
		}
		public void OnAlt(InputAction.CallbackContext context)
		{
			ButtonAction(ref rawAlt, context);
		}
		public void OnC(InputAction.CallbackContext context)
		{
			ButtonAction(ref rawC, context);
		}
		public void OnV(InputAction.CallbackContext context)
		{
			ButtonAction(ref rawV, context);
		}
		public void OnDelete(InputAction.CallbackContext context)
		{
			ButtonAction(ref rawDelete, context);
		}
	}
}
