/*
 * Keeps each flare mesh hovering just in front of its container and turned toward the main camera
 * while switched on. prepare() must run before toggle() or Update(), because it spawns one prefab
 * copy per entry and fills that entry's flare and renderer fields. toggle() shows or hides the
 * renderers and sets the shared on flag that gates the per-frame placement.
 */
using System;
using UnityEngine;

public class GameFlareController : MonoBehaviour
{
	#region Exposed in Inspector
	public GameStopFlare[] flares;
	public GameObject flarePrefab;
	#endregion Exposed in Inspector

	#region Unity Event Handlers
	void Update()
	{
		if(_isOn)
		{
			foreach(var flare in flares)
			{
				// Places the flare 0.45 units from its container along the line toward the camera,
				// so it stays on the camera side from any viewing angle. The rotation below copies
				// the camera's pitch and yaw but negates its roll.
				flare.flare.position = flare.container.position + (Camera.main.transform.position - flare.container.position).normalized * 0.45f;
				flare.flare.eulerAngles = new Vector3(Camera.main.transform.eulerAngles.x, Camera.main.transform.eulerAngles.y, -Camera.main.transform.eulerAngles.z);
			}
		}
	}
	#endregion Unity Event Handlers

	#region Instance Methods & Event Handlers
	public void prepare()
	{
		for(int i = 0; i < flares.Length; i++)
		{
			var createdFlare = Instantiate(flarePrefab) as GameObject;
			flares[i].flare = createdFlare.transform;
			flares[i].renderer = createdFlare.GetComponent<MeshRenderer>();
			createdFlare.transform.SetParent(flares[i].container);
			// Hidden at creation to match the initial off state of _isOn.
			flares[i].renderer.enabled = false;
		}
	}

	public void toggle(bool isOn)
	{
		// Repeated calls with the current state do nothing.
		if(_isOn != isOn)
		{
			_isOn = isOn;
			foreach(var flare in flares)
			{
				flare.renderer.enabled = isOn;
			}
		}
	}
	#endregion Instance Methods & Event Handlers

	#region Local Variables
	bool _isOn = false;
	#endregion Local Variables
}

[Serializable]
public class GameStopFlare
{
	#region Exposed In Inspector
	public Transform container, flare;
	public MeshRenderer renderer;
	#endregion Exposed in Inspector
}
