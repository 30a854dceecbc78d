/*
 * Poses a rider model on a vehicle from the car's speed, steering and front-lift values. Start
 * snaps the rider pelvis to the car's pelvis pivot and stores the spine pivot's rest position.
 * Update then shifts pelvis and spine sideways by a smoothed steering value and leans the spine
 * forward with speed. HideRider and ToggleRenderers switch the renderer objects, treat names
 * containing "Arm" apart, and share the isVisible flag.
 */
using UnityEngine;

public class RiderController : MonoBehaviour
{
    
	public bool editMode;	

    [Header("From Rider")]
	public Transform riderPelvis;
    public Transform leftHand;
    public Transform rightHand;
	public Transform headPivot;
	public GameObject[] renderers;

    [Header("From Car Prefab")]
    public CarController carController;
    public Transform pelvisPivot;
    public Transform spinePivot;
	public Transform leftFootPivot;
	public Transform rightFootPivot;
	public Transform camPivot;
	public Transform lookatPivot;

	Vector3 spinePos;
	/// <summary>
	/// Steering value eased toward its target each frame; both the pelvis and the spine side
	/// offsets scale with it.
	/// </summary>
	float dirFactor;
	Vector3 spineBasePos;
	Animator animator;
	bool isVisible = true;

	private void Start()
	{
        spinePos = spinePivot.localPosition;
		spineBasePos = spinePos;
		riderPelvis.position = pelvisPivot.position;
		riderPelvis.rotation = pelvisPivot.rotation;
	}

	/// <summary>
	/// Sets fixed local angles on the first five children of each hand and on two nested joints
	/// below each one. The child with the thumb name gets three full fixed rotations; the others
	/// keep x and y and only get a z angle, with the sign mirrored on the right hand. Each hand
	/// needs five children, each with a child that has a child.
	/// </summary>
	private void SetRider() 
	{
		//Left hand finger joints
		for(int i=0; i<5; i++){
			Transform j = leftHand.GetChild(i);
			if(j.name == "Biped_LeftHandThumb1") 
			{
				j.localEulerAngles = new Vector3(37f, 50f, 45f);
				j.GetChild(0).localEulerAngles = new Vector3(0f, 7f, 6f);
				j.GetChild(0).GetChild(0).localEulerAngles = new Vector3(7f, -26f, 13f);
			}
			else 
			{
				j.localEulerAngles = new Vector3(j.localEulerAngles.x, j.localEulerAngles.y, 75f);
				j.GetChild(0).localEulerAngles = new Vector3(j.GetChild(0).localEulerAngles.x, j.GetChild(0).localEulerAngles.y, 70f);
				j.GetChild(0).GetChild(0).localEulerAngles = new Vector3(j.GetChild(0).GetChild(0).localEulerAngles.x, j.GetChild(0).GetChild(0).localEulerAngles.y, 30f);
			}
		}

		//Right hand finger joints
		for(int i=0; i<5; i++){
			Transform j = rightHand.GetChild(i);
			if(j.name == "Biped_RightHandThumb1") 
			{
				j.localEulerAngles = new Vector3(0f, 23f, 338f);
				j.GetChild(0).localEulerAngles = new Vector3(0f, 343f, 16f);
				j.GetChild(0).GetChild(0).localEulerAngles = new Vector3(7f, 334f, 13f);
			}
			else 
			{
				j.localEulerAngles = new Vector3(j.localEulerAngles.x, j.localEulerAngles.y, -75f);
				j.GetChild(0).localEulerAngles = new Vector3(j.GetChild(0).localEulerAngles.x, j.GetChild(0).localEulerAngles.y, -70f);
				j.GetChild(0).GetChild(0).localEulerAngles = new Vector3(j.GetChild(0).GetChild(0).localEulerAngles.x, j.GetChild(0).GetChild(0).localEulerAngles.y, -30f);
			}
		}
	}

	void Update()
	{
		float ff = carController.carData.riderFoldFactor;
		float xrf = carController.carData.xRotationFactor;
		// A speed of 75 gives t = 0.5; a speed of 150 or more gives 1.
		float t = Mathf.Clamp(carController.currentSpeed/150,0,1);
		if(editMode)
		{
			float z = carController.bodyTransform.localEulerAngles.z;
			// Maps rolls past 90 back below it, e.g. 350 becomes 10, which gives a target of 1.
			if(z>90) z = 360 - z;
			t = Mathf.Clamp(0.666666666f, 0, 1);
			dirFactor = Mathf.Lerp(dirFactor, z/10, Time.deltaTime * 5);
		}
		else 
		{
			dirFactor = Mathf.Lerp(dirFactor, carController.steeringAngle, Time.deltaTime * 10);
		}

		riderPelvis.localPosition = new Vector3(pelvisPivot.localPosition.x + dirFactor * xrf * 0.005f, pelvisPivot.localPosition.y, pelvisPivot.localPosition.z);
		if(!editMode)
		{
			// A lift duration of 0.2 gives 0.4; from about 0.34 on, the forward lean is gone.
			float x = Mathf.Clamp(1 - carController.frontLiftDuration * 3, 0, 1);
			spinePos = spineBasePos + spinePivot.forward * (ff * x) * t;
			// Overrides x after the forward lean, so the spine sits opposite the pelvis at twice
			// its offset.
			spinePos.x = -dirFactor * xrf * 0.01f;
			spinePivot.localPosition = Vector3.Lerp(spinePivot.localPosition, spinePos, Time.deltaTime * 10);
		}

		if(editMode)
		{
			// Replaces the local position set above with the pivot's full world pose.
			riderPelvis.position = pelvisPivot.position;
			riderPelvis.rotation = pelvisPivot.rotation;
		}
	}

	public void HideRider(bool hide = true)
	{
		isVisible = !hide;
		foreach(GameObject o in renderers)
		{
			if(o.name.Contains("Arm"))
			{
				o.SetActive(true);
			}
			else 
			{
				o.SetActive(!hide);
			}
		}
	}

	public void ToggleRenderers() 
	{
		foreach(GameObject o in renderers)
		{
			// When hidden, only arm objects flip; every other renderer is forced off.
			if(isVisible)
			{
				o.SetActive(!o.activeSelf);
			}
			else 
			{
				if(o.name.Contains("Arm"))
				{
					o.SetActive(!o.activeSelf);
				}
				else 
				{
					o.SetActive(false);
				}
			}
		}
	}
}
