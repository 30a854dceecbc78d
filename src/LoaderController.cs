/*
 * Keeps the screen from sleeping and waits one second. It then logs a screen name and loads the
 * scenario scene if DataController asks for the video, or the main menu otherwise.
 */
using System.Collections;
using GarnodorTools;
using UnityEngine;

public class LoaderController : MonoBehaviour {

	private IEnumerator Start () {
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        yield return new WaitForSeconds(1f);
        
        if (DataController.shouldDisplayScenarioVideo) {
            Analytics.LogScreen("LoadingVideo");
            Application.LoadLevel("scenario");
        } else {
            Analytics.LogScreen("LoadingGame");
            Application.LoadLevel("mainmenu");
        }
	}
}
