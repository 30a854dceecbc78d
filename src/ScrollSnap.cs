/*
 * Snaps a ScrollRect to the page nearest its scroll position. Start collects one ScrollElement per
 * content child. After 0.1 s, setPositions turns each child's anchored x into a normalized scroll
 * point and jumps to the saved level. A drag records its starting page; on release the nearest
 * page is chosen, or a fast fling steps one page. Update then eases the normalized position toward
 * that page while scaling the active page and the others toward their sizes.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(ScrollRect))]
public class ScrollSnap : MonoBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler
{
	public Transform pagination;
	[Tooltip("Snap horizontally")]
	public bool snapInH = true;
	[Tooltip("Snap vertically")]
    public bool snapInV = true;
    public float snapSpeed = 10;
	public float inertiaCutoffMagnitude = 200;
	public float activeElementScale = 1;
	public float inactiveElementScale = 1;
	
	private int pageCount = 1;
	private float totalWidth;
	private bool dragInit = true;
	/// <summary>
	/// Indexed like points and the content children.
	/// </summary>
	private ScrollElement[] elements;
	private float[] points;
	private ScrollRect scroll;
	private bool LerpH;
	private float targetH;
	private bool LerpV;
	private float targetV;
	private int currentElement;
	private int dragStartNearest;
	private float screenRate;

	private void Start()
    {
        scroll = gameObject.GetComponent<ScrollRect>();
		scroll.inertia = true;
		pageCount = scroll.content.transform.childCount;
		elements = new ScrollElement[pageCount];
		for(int i=0; i<pageCount; i++)
		{
			// Takes the i-th ScrollElement found under the content, so there must be at least one
			// per child, in child order.
			elements[i] = scroll.content.transform.GetComponentsInChildren<ScrollElement>()[i] as ScrollElement;
		}
		
		screenRate = (float)Screen.width/(float)Screen.height;

		Invoke("setPositions", 0.1f);
	}	

	private void setPositions()
	{
		totalWidth = scroll.content.rect.width;

		if(pageCount > 0)
        {
			points = new float[pageCount];
			for(int i=0; i<pageCount; i++)
            {
				// Example: width 3000 on a 16:9 screen gives 3000/(3000-1280) ≈ 1.744. A child at
				// x 900 is 0.3 of the width and maps to 0.5 - 0.2*1.744 ≈ 0.151.
				float screenRateOffset = totalWidth/(totalWidth - screenRate * 720);
				float tempPositionX = scroll.content.transform.GetChild(i).GetComponent<RectTransform>().anchoredPosition.x;
                float positionX = tempPositionX/totalWidth;
				float offsetX = 0.5f + ((positionX - 0.5f) * screenRateOffset);
                points[i] = offsetX;
			}
		}
        else
 		{
			points = new float[1];
			points[0] = 0;
		}

		// Jumps without easing to the page of the saved level; if no page matches, the scroll
		// stays where it is.
		for(int i=0; i<pageCount; i++)
        {
			if(DataController.instance.selectedLevel == elements[i].levelType)
			{
				GotoTarget(i);
				break;
			}
		}
	}
	
	private void Update()
    {
		if(LerpH)
        {
			// Each frame closes snapSpeed times the frame time of the gap, e.g. 10 * 0.016 = 16
			// percent, until it is within 0.001.
			scroll.horizontalNormalizedPosition = Mathf.Lerp(scroll.horizontalNormalizedPosition, targetH, snapSpeed * Time.deltaTime);
			for(int i=0; i<pageCount; i++)
			{
				if(i==currentElement)
				{
					elements[i].transform.localScale = Vector3.Lerp(elements[i].transform.localScale, Vector3.one * activeElementScale, snapSpeed * Time.deltaTime);
				}
				else
				{
					elements[i].transform.localScale = Vector3.Lerp(elements[i].transform.localScale, Vector3.one * inactiveElementScale, snapSpeed * Time.deltaTime);
				}
			}

			if(Mathf.Abs(scroll.horizontalNormalizedPosition - targetH) < 0.001f) LerpH = false;
		}

		if(LerpV)
        {
			scroll.verticalNormalizedPosition = Mathf.Lerp(scroll.verticalNormalizedPosition, targetV, snapSpeed * Time.deltaTime);
			for(int i=0; i<pageCount; i++)
			{
				if(i==currentElement)
				{
					elements[i].transform.localScale = Vector3.Lerp(elements[i].transform.localScale, Vector3.one * activeElementScale, snapSpeed * Time.deltaTime);
				}
				else
				{
					elements[i].transform.localScale = Vector3.Lerp(elements[i].transform.localScale, Vector3.one * inactiveElementScale, snapSpeed * Time.deltaTime);
				}
			}

			if(Mathf.Abs(scroll.verticalNormalizedPosition - targetV) < 0.001f) LerpV = false;
		}
	}
	
	public void OnBeginDrag(PointerEventData eventData)
    {
	}
	
	public void OnEndDrag(PointerEventData eventData)
    {
		// The nearest page always comes from the horizontal position, even when snapping
		// vertically.
		currentElement = FindNearest(scroll.horizontalNormalizedPosition, points);
		if(currentElement == dragStartNearest)
        {
			// A fling counts only above the cutoff speed, 200 by default, and the two are compared
			// squared.
			if(scroll.velocity.sqrMagnitude > inertiaCutoffMagnitude * inertiaCutoffMagnitude)
            {
				// Content moving left steps forward one page, and x above 1 steps back one. An x
				// between 0 and 1 keeps the page, and the clamp keeps any step inside the points.
				if(scroll.velocity.x < 0)
                {
					currentElement = dragStartNearest + 1;
                }
                else if(scroll.velocity.x > 1)
                {
					currentElement = dragStartNearest - 1;
				}
				currentElement = Mathf.Clamp(currentElement, 0, points.Length-1);
			}
		}
		
		if(scroll.horizontal && snapInH)
        {
            targetH = points[currentElement];
            LerpH = true;
        }

		if(scroll.vertical && snapInV)
		{
			targetV = points[currentElement];
			LerpV = true;
		}

		elements[currentElement].SetSelected();
		CheckPages();
		// While easing, Update rescales gradually; otherwise the scales are set at once.
		if(!LerpH && !LerpV) RescaleElements();
		// Lets the next drag record its own starting page.
		dragInit = true;
	}
	
	private void GotoTarget(int target)
	{
		currentElement = target;
		if(snapInH)
        {
            scroll.horizontalNormalizedPosition = points[currentElement];
        }
		if(snapInV)
		{
			scroll.verticalNormalizedPosition = points[currentElement];
		}
		RescaleElements();
		CheckPages();
	}

	/// <summary>
	/// Eased counterpart of GotoTarget, keyed by level type; an unmatched type changes nothing.
	/// </summary>
	public void GotoLevel(LevelType levelType)
	{
		for(int i=0; i<pageCount; i++)
		{
			if(elements[i].GetComponent<ScrollElement>().levelType == levelType)
			{
				currentElement = i;
				if(snapInH)
				{
					targetH = points[currentElement];
					LerpH = true;
				}
				if(snapInV)
				{
					targetV = points[currentElement];
					LerpV = true;
				}

				elements[currentElement].SetSelected();
				CheckPages();
				if(!LerpH && !LerpV) RescaleElements();
				dragInit = true;
				
				break;
			}
		}
	}

	private void RescaleElements()
	{
		for(int i=0; i<pageCount; i++)
		{
			if(i==currentElement)
			{
				elements[i].transform.localScale = Vector3.one * activeElementScale;
			}
			else
			{
				elements[i].transform.localScale = Vector3.one * inactiveElementScale;
			}
		}
	}
	
	public void OnDrag(PointerEventData eventData)
    {
		if(dragInit)
        {
			// Only the first drag event after a release records the starting page.
			dragStartNearest = FindNearest(scroll.horizontalNormalizedPosition, points);
			dragInit = false;
		}
		// A new drag cancels any snap in progress.
		LerpH = false;
        LerpV = false;
    }
	
	private void CheckPages()
	{
		if(pagination)
		{
			for(int i=0; i<pagination.transform.childCount; i++)
			{
				// Each pagination child needs a Toggle; only the one at the current index is
				// turned on.
				pagination.transform.GetChild(i).GetComponent<Toggle>().isOn = currentElement == i;
			}
		}
	}
	
	private int FindNearest(float f, float[] array)
    {
		float distance = Mathf.Infinity;
		
		int output = 0;
		
		for(int index=0;index<array.Length;index++)
        {
			// The strict comparison keeps the lower index on ties; an empty array returns 0.
			if(Mathf.Abs(array[index]-f) < distance)
            {
				distance = Mathf.Abs(array[index]-f);
				output = index;
			}

		}
		return output;
	}
}
