/*
 * Shows tutorial dialogue in an overlay. display starts displayDelayed, which waits 0.3 seconds,
 * queues localized lines for the training type and clears the matching flag. It then fades in the
 * box and dim background over half a second and types the first line. buttonNextClicked either
 * skips the typing in progress or moves to the next queued line. When the queue empties,
 * ShowScript calls hide to fade out and deactivate the container. With a target graphic, show
 * swaps in maskMaterial and animateAndShow shrinks a circular mask onto the target.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine.UI;
using RedBlueGames.Tools.TextTyper;

public class TrainerController : MonoBehaviour
{
	public GameObject container;
	public CanvasGroup boxGroup;
	public Image background;
	public Text label;
	public TextTyper textTyper;
	public Camera uiCamera;
	public Material maskMaterial;
	public AudioClip printSound;

	public Image garageButton;

	/// <summary>
	/// Lines waiting to be typed, taken one per ShowScript. displayDelayed appends to this queue
	/// without clearing it.
	/// </summary>
	private Queue<string> dialogueLines = new Queue<string>();
	private TrainingTypes currentType;

	public static bool isOpen
	{
		get
		{
			return instance.container.activeSelf;
		}
	}
	public static TrainerController instance
	{
		get
		{
			if (!_instance)
			{
				_instance = (GameObject.FindObjectOfType(typeof(TrainerController)) as TrainerController);
			}
			
			return _instance;
		}
	}
	private static TrainerController _instance;

	private void Awake()
	{
		_instance = this;
	}

	/// <summary>
	/// This is static and runs the coroutine on the instance, so callers need no reference to it.
	/// </summary>
	public static void display(TrainingTypes type, Graphic target = null, float radius = 60f, bool right = true)
	{
		instance.StartCoroutine(instance.displayDelayed(type, target, radius, right));
	}

	private IEnumerator displayDelayed(TrainingTypes type, Graphic target, float radius, bool right)
	{
		bool bgAnim = true;
		
		currentType = type;

		// With a target, the background is held at 0.8 alpha from the start while the mask
		// animates, instead of fading.
		if(target != null)
		{
			bgAnim = false;
		}
		else
		{
			background.material = null;
		}

		// When right is false, the container, label and background are all mirrored by a negative
		// X scale.
		if(right)
		{
			container.transform.localScale = new Vector3(1f, 1f, 1f);
			label.transform.localScale = new Vector3(1f, 1f, 1f);
			background.transform.localScale = new Vector3(1f, 1f, 1f);
		}
		else
		{
			container.transform.localScale = new Vector3(-1f, 1f, 1f);
			label.transform.localScale = new Vector3(-1f, 1f, 1f);
			background.transform.localScale = new Vector3(-1f, 1f, 1f);
		}

		label.text = string.Empty;

		yield return new WaitForSeconds(0.3f);

		if(currentType == TrainingTypes.Scenario)
		{
			// The [name] placeholder is replaced with the player's name. Boss and NewMap below
			// leave every flag unchanged.
			dialogueLines.Enqueue(ScriptLocalization.Get("training_0").Replace("[name]", DataController.instance.playerName));
			dialogueLines.Enqueue(ScriptLocalization.Get("training_1"));
			dialogueLines.Enqueue(ScriptLocalization.Get("training_2"));
            dialogueLines.Enqueue (ScriptLocalization.Get ("training_3"));
			DataController.instance.shouldDisplayTrainerForScenario = false;
		}
		else if(currentType == TrainingTypes.Map)
		{
			dialogueLines.Enqueue(ScriptLocalization.Get("training_4"));
			dialogueLines.Enqueue(ScriptLocalization.Get("training_5"));
			dialogueLines.Enqueue(ScriptLocalization.Get("training_6"));
			DataController.instance.shouldDisplayTrainerForMap = false;
		}
		else if(currentType == TrainingTypes.Police)
		{
			dialogueLines.Enqueue(ScriptLocalization.Get("training_7"));
			dialogueLines.Enqueue(ScriptLocalization.Get("training_8"));
			DataController.instance.shouldDisplayTrainerForPolice = false;
		}
		else if(currentType == TrainingTypes.Upgrade)
		{
			dialogueLines.Enqueue(ScriptLocalization.Get("training_9"));
			dialogueLines.Enqueue(ScriptLocalization.Get("training_10"));
			DataController.instance.shouldDisplayTrainerForUpgrade = false;
		}
		else if(currentType == TrainingTypes.Boss)
		{
			dialogueLines.Enqueue(ScriptLocalization.Get("training_11"));
		}
		else if(currentType == TrainingTypes.NewMap)
		{
			dialogueLines.Enqueue(ScriptLocalization.Get("training_12"));
		}

		container.SetActive(true);

		if(target != null)
		{
			show(target, radius);
		}

		// The timer rises by twice the frame time, so the fade reaches full strength in half a
		// second.
		float timer = 0f;
		while(timer < 1f)
		{
			boxGroup.alpha = timer;
						
			if(bgAnim)
			{
				background.color = new Color(0f, 0f, 0f, timer * .8f);
			}
			else
			{
				background.color = new Color(0f, 0f, 0f, .8f);
			}
			
			timer += Time.deltaTime * 2f;
			yield return new WaitForEndOfFrame();
		}

		boxGroup.alpha = 1f;
	
		background.color = new Color(0f, 0f, 0f, .8f);

		ShowScript();
	}

	private bool hiding;

	/// <summary>
	/// The hiding flag stops a second call from starting an overlapping fade-out.
	/// </summary>
	public void hide()
	{
		if(hiding) return;
		hiding = true;
		StartCoroutine(hideDelayed());
	}

	private IEnumerator hideDelayed()
	{
		float timer = 1f;
		while(timer > 0f)
		{
			boxGroup.alpha = timer;

			background.color = new Color(0f, 0f, 0f, timer * .8f);
			
			timer -= Time.deltaTime * 2f;
			yield return new WaitForEndOfFrame();
		}

		boxGroup.alpha = 0f;
		
		background.color = new Color(0f, 0f, 0f, 0f);

		container.SetActive(false);

		hiding = false;
	}

	public void buttonNextClicked()
	{
		if(textTyper.IsSkippable())
		{
			textTyper.Skip();
		}
		else
		{
			ShowScript();
		}
	}

	public void show(Graphic target, float radius)
	{
		background.material = maskMaterial;
		instance.StartCoroutine(instance.animateAndShow(target, radius));
	}

	public IEnumerator animateAndShow(Graphic _target, float radius)
	{
		// The centre is normalized by screen width on both axes, with y shifted by half the
		// width-height difference so the mask stays circular. For example, at 1920x1080 the point
		// (960, 540) maps to (0.5, (540 + 420) / 1920 = 0.5).
		int centerPropertyID = Shader.PropertyToID("_Center");
		int radiusPropertyID = Shader.PropertyToID("_Radius");

		Vector3 position = uiCamera.WorldToScreenPoint(_target.transform.position);

		Vector4 center = new Vector4(position.x / uiCamera.pixelWidth, (position.y + (uiCamera.pixelWidth - uiCamera.pixelHeight) / 2f) / uiCamera.pixelWidth);
				
		maskMaterial.SetVector(centerPropertyID, center);
		// A radius of 2 in these width units starts the mask larger than the screen.
		maskMaterial.SetFloat(radiusPropertyID, 2f);

		container.SetActive(true);

		Vector2 pivot;
		Vector2 anchoredPosition;

		if(position.x > uiCamera.pixelWidth / 2f)
		{
			pivot.x = 1f;
			anchoredPosition.x = -radius - 110f;
		}
		else
		{
			pivot.x = 0f;
			anchoredPosition.x = radius + 110f;
		}
		
		if(position.y > uiCamera.pixelHeight / 2f)
		{
			pivot.y = 1f;
			anchoredPosition.y = -radius - 43f;
		}
		else
		{
			pivot.y = 0f;
			anchoredPosition.y = radius + 43f;
		}

		float start = Time.time;
		float duration = 0.5f;
		float end = start + duration;
		float startRadius = 2f;
		// For example, a radius of 80 ends at 80 / 720 ≈ 0.111.
		float endRadius = radius / 720f;

		float currentRadius = startRadius;
		while(Time.time < end)
		{
			currentRadius = sinLerp(startRadius, endRadius, (Time.time - start) / duration);
			maskMaterial.SetFloat(radiusPropertyID, currentRadius);
			yield return new WaitForEndOfFrame();
		}
		
		maskMaterial.SetFloat(radiusPropertyID, endRadius);
	}

	/// <summary>
	/// Eases out along a quarter sine wave. A value of 0.5 is sin(π/4) ≈ 0.707 of the way.
	/// </summary>
	public static float sinLerp(float start, float end, float value)
	{
		return Mathf.Lerp(start, end, Mathf.Sin(value * Mathf.PI * 0.5f));
	}

	private void ShowScript()
	{
		if (dialogueLines.Count <= 0) 
		{
			hide();
			return;
		}

		if(currentType == TrainingTypes.Scenario)
		{
			// On the scenario tutorial's final line the garage button is highlighted.
			if(dialogueLines.Count == 1)
			{
				show(garageButton, 80f);
			}
		}
		
		textTyper.TypeText(dialogueLines.Dequeue(), -1f);
	}

	/// <summary>
	/// Replays the print sound for every visible character, restarting it each time. It adds an
	/// AudioSource on first use if none exists.
	/// </summary>
	public void handleCharacterPrinted(string printedCharacter)
	{
		if (printedCharacter == " " || printedCharacter == "\n") {
			return;
		}
		
		AudioSource audioSource = GetComponent<AudioSource>();
		if (audioSource == null) {
			audioSource = gameObject.AddComponent<AudioSource>();
		}
		
		audioSource.clip = printSound;
		audioSource.Play();
	}

	public void handlePrintCompleted()
	{
	}
}
