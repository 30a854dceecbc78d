/*
 * Places the wheel horizontally at 30% of the camera viewport's width, keeping its own height and
 * depth.
 */
using UnityEngine;

public class SteeringWheel : MonoBehaviour
{
	public Transform wheelTransform;

	private void Start()
	{
		Vector3 vector = base.camera.ViewportToWorldPoint(new Vector3(0.3f, 0f, this.wheelTransform.localPosition.z));
		this.wheelTransform.position = new Vector3(vector.x, this.wheelTransform.position.y, this.wheelTransform.position.z);
	}
}
