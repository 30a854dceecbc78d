/*
 * Saves screenshots as numbered PNGs. While startOnPlay is set, each Update queues a capture that
 * reads the screen at the end of the frame, and captureFramerate 60 advances game time by a fixed
 * step per frame. R toggles capturing, and the counter kept in PlayerPrefs lets file names
 * continue across runs.
 */
using UnityEngine;
using System.Collections;

public class CaptureScreen : MonoBehaviour {
	
	public string savePath;
	public string fileName;
	
	public bool startOnPlay = true;
	public bool captureOneShot = true;
	
	private int i = 0;
	
	void Start () 
	{
		if(startOnPlay)
		{
			Time.captureFramerate = 60;
		}
		else
		{
			Time.captureFramerate = 0;
		}
		
		i = PlayerPrefs.GetInt("screenshotID", 0);
	}
	
	void Update () 
	{
		if(startOnPlay)
		{
			StartCoroutine(TakeScreenshot(savePath, fileName + "-" + i.ToString()));
			
			i = i + 1;
			PlayerPrefs.SetInt("screenshotID", i);
			
			if(captureOneShot)
			{
				// In one-shot mode a single frame is saved, and each press of R that turns
				// capturing on saves one more.
				startOnPlay = false;
			}
		}

		if(Input.GetKeyDown(KeyCode.R))
		{
			startOnPlay = !startOnPlay;
			if(startOnPlay)
			{
				Time.captureFramerate = 60;
			}
			else
			{
				Time.captureFramerate = 0;
			}
		}
	}

	IEnumerator TakeScreenshot(string savePath, string fileName)
	{
		yield return new WaitForEndOfFrame();
		
		int width = Screen.width;
		int height = Screen.height;
		Texture2D tex = new Texture2D(width, height, TextureFormat.RGB24, false);

		tex.ReadPixels(new Rect(0, 0, width, height), 0, 0);
		tex.Apply();
		
		byte[] screenshot = tex.EncodeToPNG();
		Destroy(tex);
		// The file goes to savePath joined with "/" and named like fileName-7.png.
		System.IO.File.WriteAllBytes(savePath + "/" + fileName + ".png", screenshot);
	}
}
