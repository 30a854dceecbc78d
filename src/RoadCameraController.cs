/*
 * Presents the selected vehicle on a road backdrop. ChangeCar loads the prefab from Resources
 * under "Cars/", parents it here and places it at a start pose. ShowMoto resets that pose and
 * starts the "coming" animation, and GoMoto starts the "going" one. Update advances whichever flag
 * is set, spins the first two tires by the distance moved, and tilts the camera orbit from the
 * device accelerometer every frame. ChangeCar also runs when DataController.carChanged fires while
 * this component is enabled.
 */
using UnityEngine;

public class RoadCameraController : MonoBehaviour
{
    public Transform roadCameraContainer;
    public Transform roadCameraOrbit;
	public Cubemap roadReflection;

    [HideInInspector]
    public CarController currentCar;

    GameObject rider;
    RootMotion.FinalIK.BipedIK bipedIK;
    RiderController riderController;

    bool coming;
	bool going;
	float totalTime;
	float animSpeed = 5;

    private void Start()
    {
        // ShowMoto works on the car that ChangeCar creates, so this order matters.
        ChangeCar(DataController.instance.lastSelectedCarModel);
        ShowMoto();
        Shader.WarmupAllShaders();
    }

    public void ChangeCar(string carModel)
    {
        // Stops both animations so Update does not keep driving the car being replaced.
        coming = false;
        going = false;
		if(currentCar != null) Destroy(currentCar.gameObject);
        ApplicationController.playerCar = carModel;
        // An empty model name leaves no new car after the old one is destroyed.
        if (ApplicationController.playerCar != string.Empty)
        {
            GameObject c = Instantiate(Resources.Load("Cars/" + ApplicationController.playerCar) as GameObject) as GameObject;
            c.transform.SetParent(transform);
            currentCar = c.GetComponent<CarController>();
            currentCar.carTransform.localPosition = new Vector3(0.48f, 0.02f, -11.11f);
            currentCar.carTransform.localRotation = Quaternion.Euler(0, 0, 0);
            currentCar.SetMirrors(false);
            // Kept so the animations can move the rider's look-at pivot.
            riderController = currentCar.SetRider();
        }
    }
	
	void Update()
	{
		if(coming) 
		{
			// Exponential easing: at 60 fps each frame closes about 8 percent of the remaining
			// gap.
			float animValue = Time.deltaTime * animSpeed;	
			Vector3 tempPos = currentCar.carTransform.localPosition;
			Vector3 orgPos = new Vector3(4.25f, 0.7f, 9.2f);
			roadCameraContainer.localPosition = Vector3.Lerp(roadCameraContainer.localPosition, orgPos, animValue);
            currentCar.steeringAngle = Mathf.Lerp(currentCar.steeringAngle, currentCar.carData.xRotationFactor/30, animValue);
            currentCar.carTransform.localPosition = Vector3.Lerp(currentCar.carTransform.localPosition, new Vector3(2.52f, 0.02f, 8.17f), animValue);
			currentCar.carTransform.localRotation = Quaternion.Lerp(currentCar.carTransform.localRotation, Quaternion.Euler(0, 7.15f, 0), animValue);
			currentCar.bodyTransform.localRotation = Quaternion.Lerp(currentCar.bodyTransform.localRotation, Quaternion.Euler(0, -0.51f, -currentCar.carData.xRotationFactor), animValue);
            riderController.lookatPivot.position = Vector3.Lerp(riderController.lookatPivot.position, new Vector3(roadCameraContainer.position.x, roadCameraContainer.position.y-1, roadCameraContainer.position.z+2), animValue);
			// Tires turn 120 degrees per unit moved, e.g. 0.05 units gives 6 degrees this frame.
			float rotateValue = Vector3.Distance(tempPos, currentCar.carTransform.localPosition) * 120;
			currentCar.tires[0].Rotate(rotateValue,0,0);
			currentCar.tires[1].Rotate(rotateValue,0,0);
			// The camera reaching its pose ends the phase, even if the car or body is still
			// easing.
			if(Vector3.Distance(roadCameraContainer.localPosition, orgPos) < 0.01f) 
			{
				coming = false;
			}
		}

		if(going)
		{
			totalTime += Time.deltaTime;
			// The lerp fraction grows with time, 0.1 after one second, and reaches 1 at ten
			// seconds. At that point every target is hit exactly and the phase ends at the latest.
			float animValue = totalTime/10;	
			Vector3 tempPos = currentCar.carTransform.localPosition;
			roadCameraContainer.localPosition = Vector3.Lerp(roadCameraContainer.localPosition, new Vector3(4.25f, 0.65f, 14.23f), animValue);
            currentCar.steeringAngle = Mathf.Lerp(currentCar.steeringAngle, 0, animValue);
            currentCar.carTransform.localPosition = Vector3.Lerp(currentCar.carTransform.localPosition, new Vector3(2.62f, 0.02f, 17.4f), animValue);
			currentCar.carTransform.localRotation = Quaternion.Lerp(currentCar.carTransform.localRotation, Quaternion.Euler(0, 0, 0), animValue);
			currentCar.bodyTransform.localRotation = Quaternion.Lerp(currentCar.bodyTransform.localRotation, Quaternion.Euler(0, 0, 0), animValue);
			riderController.lookatPivot.position = Vector3.Lerp(riderController.lookatPivot.position, new Vector3(roadCameraContainer.position.x, roadCameraContainer.position.y, roadCameraContainer.position.z+20), animValue);
			float rotateValue = Vector3.Distance(tempPos, currentCar.carTransform.localPosition) * 120;
			currentCar.tires[0].Rotate(rotateValue,0,0);
			currentCar.tires[1].Rotate(rotateValue,0,0);
			
			if(Vector3.Distance(roadCameraContainer.localPosition, new Vector3(4.25f, 0.65f, 14.23f)) < 0.01f) 
			{
				going = false;
			}
		}
		
		// An accelerometer y of -1 tilts the orbit 5 degrees around x; an x of 1 turns it 5
		// degrees around y.
		Vector3 dir = new Vector3(-(Input.acceleration.y)*5, Input.acceleration.x * 5, 0);
		roadCameraOrbit.transform.localRotation = Quaternion.Lerp(roadCameraOrbit.transform.localRotation, Quaternion.Euler(dir), Time.deltaTime * 20);
	}

    public void ShowMoto()
    {
        if (currentCar != null)
        {
			totalTime = 0;
            currentCar.gameObject.SetActive(true);
			// A speed of 150 is where RiderController's speed clamp reaches 1.
			currentCar.currentSpeed = 150;
			currentCar.acceleration = 50;
            currentCar.steeringAngle = 0;
            currentCar.carTransform.localPosition = new Vector3(0.48f, 0.02f, -11.11f);
            currentCar.carTransform.localRotation = Quaternion.Euler(0, 0, 0);
            currentCar.bodyTransform.localRotation = Quaternion.Euler(0, 0, 15.77f);
            currentCar.SetLights(true);
            roadCameraContainer.localPosition = new Vector3(4.25f, 0.65f, 0.86f);
			Shader.SetGlobalTexture("_ReflectionTex", roadReflection);
			// Restarts the approach from the reset pose, even if a departure was running.
			going = false;
			coming = true;
        }
    }

	public void GoMoto()
	{
		if (currentCar != null)
		{
			// The going phase measures its time from this zero.
			totalTime = 0;
			coming = false;
			going = true;
		}
	}

    public void HideMoto()
    {
        if (currentCar != null) 
		{
			currentCar.gameObject.SetActive(false);
			currentCar.SetLights(false);
		}
    }

    void OnEnable()
    {
        // Paired with OnDisable, so a disabled controller stops receiving car changes.
        DataController.carChanged += ChangeCar;
    }

    void OnDisable()
    {
        DataController.carChanged -= ChangeCar;
    }
}
