/*
 * Tags a scroll page with the level type that ScrollSnap matches against.
 */
using UnityEngine;

public class ScrollElement : MonoBehaviour
{
    public LevelType levelType;

    public void SetSelected()
    {
    }
}
