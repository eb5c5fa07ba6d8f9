/*
 * Provides an on-screen joystick that appears where the player touches: the base jumps to the
 * touch point, and dragging moves the stick within dragRadius of it. Pointer handlers move the
 * stick, raise the start, move and end events, and set the pressed and return flags. FixedUpdate
 * eases the stick back to centre after release and sets the CanvasGroup's visibility. MoveInput
 * and Rotate read the same normalised Coordinates value.
 */
using System;
using UnityEngine;
using PropHunt.Input;
using PropHunt;
using PropHunt.Input.UI;
using UnityEngine.EventSystems;

namespace PropHunt.Input.UI{

	[RequireComponent(typeof(RectTransform))]
	[RequireComponent(typeof(CanvasGroup))]
	public class FP_SpawnedJoystick : FP_Joystick, IPointerDownHandler, IDragHandler, IPointerUpHandler
	{

		public RectTransform m_base;
		public RectTransform m_stick;
		public AlphaControll colorAlpha;
		public float returnRate = 15;
		public float deadMagnitude = 0.1f;
		public float dragRadius = 65;

		private bool _returnHandle;

		private RectTransform _canvas;
		private Vector3 globalStickPos;

		private bool pressed;

		private Vector2 stickOffset;
		private CanvasGroup canvasGroup;

		bool isEnabled = true;

		/// <summary>
		/// Scales the stick offset into the unit circle and applies a dead zone. With dragRadius
		/// 65, an offset of (32.5, 0) gives (0.5, 0). An offset of (3, 4) has length 5, so it gives
		/// about 0.077, which is below deadMagnitude 0.1 and becomes zero.
		/// </summary>
		private Vector2 Coordinates {
			get {
				Vector2 xyCoords;

				if (m_stick.anchoredPosition.magnitude < dragRadius) {
					xyCoords = m_stick.anchoredPosition / dragRadius;
				} else {
					xyCoords = m_stick.anchoredPosition.normalized;
				}
				if (xyCoords.sqrMagnitude < Mathf.Pow (deadMagnitude, 2)) {
					xyCoords = Vector2.zero;	
				} 

				return xyCoords;
			}
		}

		public override event Action<FP_Joystick, Vector2> OnStartJoystickMovement;
		public override event Action<FP_Joystick, Vector2> OnJoystickMovement;
		public override event Action<FP_Joystick> OnEndJoystickMovement;

		void IPointerDownHandler.OnPointerDown (PointerEventData eventData)
		{
			pressed = true;

			_returnHandle = false;

			// The base is moved under the finger, so the joystick appears where the press lands.
			if (RectTransformUtility.ScreenPointToWorldPointInRectangle (_canvas, eventData.position,
				    eventData.pressEventCamera, out globalStickPos)) {
				m_base.position = globalStickPos;
			}

			SetJoystickOffset (eventData);

			if (OnStartJoystickMovement != null)
				OnStartJoystickMovement (this, Coordinates);
		}

		void IDragHandler.OnDrag (PointerEventData eventData)
		{
			SetJoystickOffset (eventData);

			if (OnJoystickMovement != null)
				OnJoystickMovement (this, Coordinates);
		}

		void IPointerUpHandler.OnPointerUp (PointerEventData eventData)
		{
			pressed = false;

			_returnHandle = true;

			if (OnEndJoystickMovement != null)
				OnEndJoystickMovement (this);
		}

		private void SetJoystickOffset (PointerEventData eventData)
		{
			if (RectTransformUtility.ScreenPointToWorldPointInRectangle (_canvas, eventData.position,
				    eventData.pressEventCamera, out globalStickPos)) {
				m_stick.position = globalStickPos;
			}

			var offset = m_stick.anchoredPosition;

			// Clamps the stick onto the drag circle, so the stored offset never exceeds
			// dragRadius.
			if (offset.magnitude > dragRadius) {
				offset = offset.normalized * dragRadius;
				m_stick.anchoredPosition = offset;
			}

		}

		private void Start ()
		{
			canvasGroup = GetComponent<CanvasGroup> ();
			_returnHandle = true;
			var rt = GetComponent<RectTransform> ();
			rt.pivot = Vector2.one * 0.5f;
			var temp = transform;
			// Walks up the parents to the first Canvas; its RectTransform is used to turn screen
			// points into world positions. _canvas stays null if none is found.
			do {
				if (temp.GetComponent<Canvas> () != null) {
					_canvas = temp.GetComponent<RectTransform> ();
					break;
				}
				temp = temp.parent;
			} while(temp != null);
		}

		private void FixedUpdate ()
		{
			if (_returnHandle) {
				if (m_stick.anchoredPosition.magnitude > Mathf.Epsilon) {
					// Removes returnRate × deltaTime of the offset each step; with 15 and a 0.02 s
					// step, 30 percent goes each tick until the offset reaches Mathf.Epsilon.
					m_stick.anchoredPosition -= new Vector2 (
						m_stick.anchoredPosition.x * returnRate,
						m_stick.anchoredPosition.y * returnRate) * Time.deltaTime;
				} else {
					_returnHandle = false;
				}
			}

			// When disabled, the joystick is hidden and stops taking input; when enabled, alpha
			// follows the pressed state.
			if (!isEnabled) {
				canvasGroup.alpha = 0;
				canvasGroup.blocksRaycasts = canvasGroup.interactable = false;
			} else if (isEnabled == true) {
				canvasGroup.alpha = 
				pressed ? colorAlpha.pressedAlpha : colorAlpha.idleAlpha;
				canvasGroup.blocksRaycasts = canvasGroup.interactable = true;
			}
		}

		public override Vector3 MoveInput ()
		{
			return new Vector3 (Coordinates.x, 0, Coordinates.y);
		}

		public override void Rotate (Transform transformToRotate, float speed)
		{
			// A centred stick leaves the rotation unchanged, because LookRotation of a zero vector
			// has no direction.
			if (Coordinates != Vector2.zero) {
				transformToRotate.rotation = Quaternion.Slerp (transformToRotate.rotation, Quaternion.LookRotation (new Vector3 (Coordinates.x, 0, Coordinates.y)), speed * Time.deltaTime); 
			}
		}

		public override bool IsPressed ()
		{
			return pressed;
		}

		public override void Enable (bool enable)
		{
			isEnabled = enable;
		}
	}
}
