/*
 * Turns screen touches into two virtual joysticks and a tap point, published through static fields
 * that other code reads. A touch that begins near a stick's centre owns that stick until it lifts
 * or crosses a vertical line at half the scaled diagonal. Any other touch that is not over a UI
 * element becomes the tap position. Releasing the right stick raises fire, and lifting a tap
 * raises touchFire; each stays set until the start of the next Update. With auto targeting on, the
 * right stick is hidden and an auto-fire button is shown instead.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class TouchJoystick : MonoBehaviour
{
	public static TouchJoystick Instance;
	private static Vector3 _touchDelta;
	/// <summary>
	/// Tap offset from the screen centre, laid onto the XZ plane. On 1280x720, a tap at (700, 300)
	/// gives (60, 0, -60). With touchPos at zero it yields minus the centre, not zero.
	/// </summary>
	public static Vector3 touchDelta
	{
		get
		{
			_touchDelta.x = touchPos.x-screenCenter.x;
			_touchDelta.y = 0f;
			_touchDelta.z = touchPos.y-screenCenter.y;
			return _touchDelta;
		}
	}
	
	[Header("Touch Joystick")]
	[SerializeField] private Image centerLeftImage;
	[SerializeField] private Image joystickLeftImage;
	[SerializeField] private Image centerRightImage;
	[SerializeField] private Image joystickRightImage;
	[SerializeField] private GameObject autoFireButton;

	public static Vector3 leftAxis = Vector3.zero;
	public static Vector3 rightAxis = Vector3.zero;
	public static Vector2 touchPos = Vector2.zero;
	public static bool touchFire = false;
	public static bool fire = false;

	private Vector3 directionLeft;
	private Vector2 dragCenterLeft = Vector3.zero;
	private bool dragginLeft = false;
	/// <summary>
	/// Negative ids mean no finger is assigned; releases reset the stick ids to -1.
	/// </summary>
	private int rightJoyFingerId = -20;
	private int touchFingerId = -30;
	private int leftJoyFingerId = -10;

	private Vector3 directionRight;
	private Vector2 dragCenterRight = Vector3.zero;
	private bool dragginRight = false;

	private static Vector2 screenCenter = Vector3.zero;

	private float diagonal;
    private EventSystem eventSystem;

	void Awake()
	{
		Instance = this;
        eventSystem = FindObjectOfType<EventSystem>();
	}
	
	void Start()
	{
		dragCenterRight = centerRightImage.rectTransform.position;
		joystickRightImage.transform.position = dragCenterRight;
		dragCenterLeft = centerLeftImage.rectTransform.position;
		joystickLeftImage.transform.position = dragCenterLeft;
		
		// Scaled diagonal is the unit for every touch distance. On 1920x1080 it is about 2203 *
		// 0.871345 ≈ 1919, giving a 288 px grab radius, 154 px knob travel and a dividing line at
		// x ≈ 960.
		diagonal = Mathf.Sqrt( (Screen.width*Screen.width) + (Screen.height*Screen.height) );
		diagonal *= 0.871345f;
		
		// Integer division, so an odd width such as 1281 gives 640.
		screenCenter = new Vector2(Screen.width / 2, Screen.height / 2);

		// The tutorial forces manual aiming and skips SetControlMode, so the right stick keeps its
		// active state from the scene.
		if( NetworkManager.tutorial )
		{
            MyProfile.autoTarget = false;
            autoFireButton.SetActive(false);
		}
		else SetControlMode();
	}

    /// <summary>
    /// Shows either the right stick pair or the auto-fire button, never both; call again after
    /// MyProfile.autoTarget changes.
    /// </summary>
    public void SetControlMode()
    {
        if (MyProfile.autoTarget)
        {
            centerRightImage.gameObject.SetActive(false);
            joystickRightImage.gameObject.SetActive(false);
            autoFireButton.SetActive(true);
        }
        else
        {
            centerRightImage.gameObject.SetActive(true);
            joystickRightImage.gameObject.SetActive(true);
            autoFireButton.SetActive(false);
        }
    }

	void OnDisable()
	{
		// Zeroed so readers don't keep the last stick input while disabled; the fire flags are
		// left as they are.
		leftAxis = Vector3.zero;
		rightAxis = Vector3.zero;
		touchPos = Vector2.zero;
	}
	
	void Update()
	{
		// One-frame flags are cleared before new input is read; clearing touchFire also drops the
		// tap point.
		if( fire )
		{
			fire = false;
		}

		if( touchFire )
		{
			touchPos = Vector2.zero;
			touchFire = false;
		}

		if(NetworkManager.matchOver) 
		{
			// Deactivating the object runs OnDisable, which zeroes the axes.
			gameObject.SetActive(false);
			return;
		}

		// While the tutorial animates, input is ignored and the stick state stays frozen.
		if ( NetworkManager.tutorial && TutorialCanvas.Instance && TutorialCanvas.Instance.animating)
		{
			return;
		}

		int tc = Input.touchCount;
		if(tc > 0)
		{
			for(int i = 0; i < tc; i++)
			{
				Touch t = Input.GetTouch(i);
				
				switch(t.phase)
				{
					case TouchPhase.Began:
					{
						bool freeTouch = true;
						if ( (t.position - dragCenterLeft).magnitude < diagonal*0.15 )
						{
							dragginLeft = true;
							joystickLeftImage.transform.position = dragCenterLeft;
							leftJoyFingerId = t.fingerId;
							freeTouch = false;
						}
						
						// The right stick only takes touches while it is visible and manual aiming
						// is on.
						if( !MyProfile.autoTarget && joystickRightImage.gameObject.activeInHierarchy)
						{
							if( (t.position - dragCenterRight).magnitude < diagonal*0.15 )
							{
								dragginRight = true;
								joystickRightImage.transform.position = dragCenterRight;
								rightJoyFingerId = t.fingerId;
								freeTouch = false;
							}
						}
						
						if(freeTouch) 
						{
							// Touches over UI elements never become the tap point.
							if( !OnButton(t.fingerId) )
							{
								touchPos = t.position;
								touchFingerId = t.fingerId;
							}
						}
					}
					break;
					case TouchPhase.Moved:
					{
						if( t.fingerId == leftJoyFingerId )
						{
							// Dragging past the dividing line releases the stick. break leaves the
							// switch, so this touch updates nothing else this frame.
							if( t.position.x > diagonal*0.5f )
							{
								dragginLeft = false;
								leftAxis = Vector3.zero;
								joystickLeftImage.transform.position = dragCenterLeft;
								leftJoyFingerId = -1;
								break;
							}
							else
							{
								// The offset is scaled by 0.009, so a drag of about 111 px reaches
								// length 1, and longer drags are clamped to 1. A 50 px drag right
								// gives (0.45, 0, 0) and moves the knob about 0.45 * 154 ≈ 69 px.
								// z stays 0, unlike in touchDelta.
								directionLeft = (t.position - dragCenterLeft) * 0.6f;
								directionLeft *= 0.015f;
								leftAxis = directionLeft;
								if (leftAxis.sqrMagnitude > 1)
								{
									leftAxis.Normalize();
								}
								joystickLeftImage.transform.position = (Vector3)dragCenterLeft + leftAxis * (diagonal*0.08f);
							}
						}
						
						if( !MyProfile.autoTarget && joystickRightImage.gameObject.activeInHierarchy)
						{
							if( t.fingerId == rightJoyFingerId )
							{
								// Losing the right stick across the line does not set fire.
								if( t.position.x < diagonal*0.5f )
								{
									dragginRight = false;
									rightAxis = Vector3.zero;
									joystickRightImage.transform.position = dragCenterRight;
									rightJoyFingerId = -1;
									break;
								}
								else
								{
									directionRight = (t.position - dragCenterRight) * 0.6f;
									directionRight *= 0.015f;
									rightAxis = directionRight;
									if (rightAxis.sqrMagnitude > 1)
									{
										rightAxis.Normalize();
									}
									joystickRightImage.transform.position = (Vector3)dragCenterRight + rightAxis * (diagonal*0.08f);
								}
							}
						}
						
						if(t.fingerId == touchFingerId) 
						{
							touchPos = t.position;
						}
					}
					break;
					case TouchPhase.Ended:
					{
						if( t.fingerId == leftJoyFingerId )
						{
							dragginLeft = false;
							joystickLeftImage.transform.position = dragCenterLeft;
							leftAxis = Vector3.zero;
							leftJoyFingerId = -1;
						}
						
						if( !MyProfile.autoTarget && joystickRightImage.gameObject.activeInHierarchy)
						{
							if( t.fingerId == rightJoyFingerId )
							{
								dragginRight = false;
								joystickRightImage.transform.position = dragCenterRight;
								rightAxis = Vector3.zero;
								rightJoyFingerId = -1;
								// Lifting the right stick is what fires in manual mode.
								fire = true;
							}
						}
						
						if(t.fingerId == touchFingerId ) 
						{
							// A tap ending over a UI element raises nothing, and its last position
							// stays until all fingers lift.
							if( !OnButton(t.fingerId) )
							{
								touchPos = t.position;
								touchFire = true;
								touchFingerId = -30;
							}
						}
					}
					break;
				}
			}
		}
		else
		{
			// Canceled touches have no case above, so this branch releases anything still held
			// once no fingers remain. A right stick still held then also fires.
			if(dragginLeft == true)
			{
				dragginLeft = false;
				joystickLeftImage.transform.position = dragCenterLeft;
				leftAxis = Vector3.zero;
				leftJoyFingerId = -1;
			}
			
			if( !MyProfile.autoTarget && dragginRight == true)
			{
				dragginRight = false;
				joystickRightImage.transform.position = dragCenterRight;
				rightAxis = Vector3.zero;
				rightJoyFingerId = -1;
				fire = true;
			}

			if( touchPos != Vector2.zero )
			{
				touchPos = Vector2.zero;
				touchFingerId = -30;
			}
		}
	}

	/// <summary>
	/// Drops the right stick without firing and clears any pending fire; the left stick is
	/// untouched.
	/// </summary>
	public void ResetFire()
	{
		if(dragginRight == true)
		{
			dragginRight = false;
			joystickRightImage.transform.position = dragCenterRight;
			rightAxis = Vector3.zero;
			rightJoyFingerId = -1;
		}
		
		fire = false;
	}

    /// <summary>
    /// The finger id is used as the EventSystem pointer id.
    /// </summary>
    private bool OnButton(int id)
    {
        return eventSystem.IsPointerOverGameObject(id);
    }
}
