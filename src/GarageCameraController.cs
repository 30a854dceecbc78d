/*
 * Orbits the garage camera around a target from touch input while the garage scroller is not being
 * dragged. One finger adds to the horizontal and vertical spin speeds, and two fingers pinch the
 * zoom target. Every frame the spins are applied and decay, the distance eases toward its target,
 * and the camera is placed behind the target along its own facing.
 */
using UnityEngine;

public class GarageCameraController : MonoBehaviour
{
#region Singleton
	private static GarageCameraController _instance;
	public static GarageCameraController instance
	{
		get
		{
			if(_instance == null)
			{
				_instance = FindObjectOfType<GarageCameraController>();
			}
			return _instance;
		}
	}
#endregion Singleton

#region Static Methods	
	public static void displayFlag()
	{
	}
	public static void hideFlag()
	{
	}
	#endregion Static Methods

#region Unity Event Handlers
	void Awake()
	{
		_instance = this;
	}
#endregion Unity Event Handlers


#region Exposed in inspector
	public Transform target;
	public float zoomSpeed = 10f;
	/// <summary>
	/// x and y are yaw and pitch speeds per second. z is a one-frame zoom step that LateUpdate adds
	/// and then clears.
	/// </summary>
	public Vector3 cursorVelocity;
	public Vector3 cursorSpeed;
	public Transform _transform;
	public float targetDistance;
	public float distance;
	public float minDistance;
	public float maxDistance;
	public float _pinchDist;
	public Vector2 dampening;

#endregion Exposed in inspector	



		
#region Unity Event Handlers
	void LateUpdate()
	{

		if(!GarageController.isScrollerDragging)
		{
			if(Input.touchCount==1)
				{
				cursorVelocity.x += (Input.GetTouch(0).deltaPosition.x * cursorSpeed.x * 0.4f) ;

					cursorVelocity.y -= (Input.GetTouch(0).deltaPosition.y * cursorSpeed.y * 0.4f) ;
				}


			if(Input.touchCount ==2)
			{
				// Zero means no pinch is in progress, so the first two-finger frame only records
				// the spacing. After that, fingers spreading from 300 to 320 pixels with a
				// cursorSpeed.z of 1 lower targetDistance by 0.2, which zooms in.
				if(_pinchDist == 0)
				{

					_pinchDist = Vector2.Distance(Input.GetTouch(0).position,Input.GetTouch(1).position);
				}
				else
				{
					targetDistance += (_pinchDist - Vector2.Distance(Input.GetTouch(0).position,Input.GetTouch(1).position)) * 0.01f * cursorSpeed.z;
					_pinchDist = Vector2.Distance(Input.GetTouch(0).position,Input.GetTouch(1).position);
				}

				if(targetDistance < minDistance)
				{
					targetDistance = minDistance;
				}
				else if(targetDistance > maxDistance)
				{
					targetDistance = maxDistance;
				}
			}
			else
			{
				_pinchDist = 0;
			}

			
		}
		_transform.Rotate(new Vector3(0.0f, cursorVelocity.x *Time.deltaTime , 0.0f), Space.World);
		// Pitch changes only when the result stays strictly between 0 and 60 degrees, which keeps
		// the tilt in that range.
		if(_transform.eulerAngles.x + (cursorVelocity.y*Time.deltaTime) < 60)
		{
			if(_transform.eulerAngles.x + (cursorVelocity.y*Time.deltaTime) > 0)
		{
			_transform.Rotate(new Vector3(cursorVelocity.y* Time.deltaTime, 0.0f, 0.0f), Space.Self);}
		}


		targetDistance = Mathf.Clamp(targetDistance + cursorVelocity.z , minDistance, maxDistance);

		distance = Mathf.Lerp(distance, targetDistance, Time.deltaTime * zoomSpeed);

		cursorVelocity.x = Mathf.Lerp(cursorVelocity.x, 0, Time.deltaTime * dampening.x);
		cursorVelocity.y = Mathf.Lerp(cursorVelocity.y, 0, Time.deltaTime * dampening.y);

		// Ranges from 0 when the camera faces along the z axis to 0.4 when it faces along the x
		// axis, and pushes the camera that much farther out.
		var adjustment = -0.2f * (Mathf.Cos(Mathf.PI * Mathf.Abs(Vector3.Dot(camera.transform.forward, Vector3.right))) - 1);

		_transform.position = _transform.rotation * new Vector3(0.0F, 0.0F, -distance-adjustment) + target.position;
		cursorVelocity.z = 0;
	}
#endregion Unity Event Handlers
}
