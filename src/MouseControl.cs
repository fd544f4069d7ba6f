/*
 * Turns a drag on the pad into mouse commands: MST at the start, MDN with the offset from where
 * the drag began, and MUP at the end.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class MouseControl : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    private Vector2 pivotPosition;
    private int lastX;
    private int lastY;

    public void OnBeginDrag(PointerEventData pointerEventData)
    {
        ConnectServer.WriteLine("MST");
        pivotPosition = pointerEventData.position;
    }

    public void OnDrag(PointerEventData pointerEventData)
    {
        int X = (int)(pointerEventData.position.x - pivotPosition.x);
        int Y = (int)(pointerEventData.position.y - pivotPosition.y);

        // Offsets are the total distance from the start point, not per-frame steps; unchanged
        // offsets are not resent, and Y is sent negated, so dragging up gives a negative value.
        if (X != lastX || Y != lastY)
        {
            ConnectServer.WriteLine(string.Format("MDN\t{0}\t{1}", X, -Y));
            lastX = X;
            lastY = Y;
        }
    }

    public void OnEndDrag(PointerEventData pointerEventData)
    {
        ConnectServer.WriteLine("MUP");
    }
}
