/*
 * Makes a UI element tilt and sink toward the spot where it is held. Pointer enter and exit set or
 * clear the camera, and down and up set the pressed flag. While both hold, Update raycasts the
 * mouse against this button to get a target pose. Otherwise the target is the starting pose, and
 * the button eases back to it.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class LeanButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
{
		Animator _animator;
		Vector3 _originPos;
		Quaternion _originRot;
		bool _pressed;
		Camera _pointerCamera;
		BoxCollider _raycastCollider;

		[Range(0,10)] public float m_horizontalPressedAngle = 2;
		public float m_pressedDepth = 5;
		[Range(1,10)] public float m_animSpeed = 5;
	
    void Awake()
		{
				_animator = GetComponent<Animator> ();
				_originPos = transform.localPosition;
				_originRot = transform.localRotation;

				_raycastCollider = GetComponent<BoxCollider>(); 
				// The raycast needs a collider, so one is added and sized to the rect when none is
				// present.
				if(_raycastCollider == null){
						_raycastCollider = gameObject.AddComponent<BoxCollider>();
						_UpdateCollider();
				}
    }

    void Update()
		{
				Vector3 destLocalPos = _originPos;
				Quaternion destLocalRot = _originRot;
				// processing when pressed
				if (_pointerCamera != null && _pressed)
				{
						Ray r = _pointerCamera.ScreenPointToRay(Input.mousePosition);
						RaycastHit raycastHit;
						// Only objects on the UI layer are tested, and only a hit on this button's
						// own transform changes the target.
						if (Physics.Raycast(r.origin, r.direction, out raycastHit, float.MaxValue, LayerMask.GetMask("UI"))){
								if(raycastHit.transform == transform){
										Vector3 localHitPos = transform.InverseTransformPoint(raycastHit.point);
										Vector2 localHitPos2d = new Vector2(localHitPos.x, localHitPos.y);
										// With a centred pivot, dividing by rect.max maps the
										// edges to -1 and 1 and the centre to 0.
										Vector2 normalizedHitPos = new Vector2(localHitPos2d.x / (transform as RectTransform).rect.max.x, localHitPos2d.y / (transform as RectTransform).rect.max.y);
										destLocalPos = _CalcPos(normalizedHitPos);
										destLocalRot = _CalcRot(normalizedHitPos);
								}
						}
				}
				// animate
				transform.localPosition = Vector3.Lerp(transform.localPosition, destLocalPos, Time.deltaTime * m_animSpeed);
				// Moving a fraction deltaTime*m_animSpeed of the remaining gap each frame gives
				// easing that slows near the target.
				transform.localRotation = Quaternion.Lerp(transform.localRotation, destLocalRot, Time.deltaTime * m_animSpeed);
				// Resizing every frame keeps the collider's z depth and matches any layout change
				// in the rect.
				_UpdateCollider();
    }

		void _UpdateCollider(){
				_raycastCollider.size = new Vector3((transform as RectTransform).rect.size.x, (transform as RectTransform).rect.size.y, _raycastCollider.size.z);
		}

		Vector3 _CalcPos(Vector2 touchPoint)
		{
				Rect rect = (transform as RectTransform).rect;
				float width = rect.width;
			// depth
			var tanTheta =  Mathf.Tan(m_horizontalPressedAngle * Mathf.Deg2Rad);
			var d = tanTheta * width;
				var ty = touchPoint.x * (d / 2);
				// Depth replaces the origin z. With angle 2 and width 200, d ≈ 6.98, so a
				// right-edge touch gives z ≈ 5 + 3.49.
				Vector3 pos = new Vector3(_originPos.x, _originPos.y, m_pressedDepth + Mathf.Abs(ty));
				return pos;
		}

		Quaternion _CalcRot(Vector2 touchPoint)
		{
				Rect rect = (transform as RectTransform).rect;
		var tanTheta =  Mathf.Tan(m_horizontalPressedAngle * Mathf.Deg2Rad);
				float besideLength = tanTheta * rect.width;
		var x = rect.width / 2;
		var y = rect.height / 2;
				var dy = touchPoint.x * (besideLength / 2);
				var dx = touchPoint.y * (besideLength / 2);
		// With height 100 and a top-edge touch, dx ≈ 3.49 and ax = atan2(3.49, 50) ≈ 4°.
		var ax = Mathf.Atan2(dx, y) * Mathf.Rad2Deg;
				var ay = -Mathf.Atan2(dy, x) * Mathf.Rad2Deg;
				Quaternion rot = Quaternion.Euler(ax, ay, 0);

				return rot;
		}


		public void OnPointerEnter (PointerEventData eventData)
		{
				_pointerCamera = eventData.enterEventCamera;
		}

		public void OnPointerExit (PointerEventData eventData)
		{
				_pointerCamera = null;
		}

		public void OnPointerDown (PointerEventData eventData)
		{
				_pressed = true;
		}

		public void OnPointerUp (PointerEventData eventData)
		{
				_pressed = false;
		}
}
