/*
 * Adds speed times the frame time to the world z angle every frame, 50 degrees per second by
 * default.
 */
using UnityEngine;

public class RotateZ : MonoBehaviour
{
	Transform myTransform;
	public float speed = 50;

	private void Start()
	{
		myTransform = transform;
	}

	private void Update() 
	{
		myTransform.eulerAngles = new Vector3(myTransform.eulerAngles.x, myTransform.eulerAngles.y, myTransform.eulerAngles.z + Time.deltaTime * speed);
	}	
}
