/*
 * A UI Graphic with an empty vertex fill, so it draws nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class Clickable : Graphic
{
    override protected void OnFillVBO(System.Collections.Generic.List<UIVertex> vbo)
    {

    }
}
