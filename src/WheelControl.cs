/*
 * Turns vertical drags into scroll-wheel steps, sending one WHL of +120 or -120 for every 30
 * pixels moved.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class WheelControl : MonoBehaviour, IBeginDragHandler, IDragHandler
{
    private Vector2 pivotPosition;

    public void OnBeginDrag(PointerEventData pointerEventData)
    {
        pivotPosition = pointerEventData.position;
    }

    public void OnDrag(PointerEventData pointerEventData)
    {
        int Y = (int)(pointerEventData.position.y - pivotPosition.y);
        if (Mathf.Abs(Y) >= 30)
        {
            ConnectServer.WriteLine(string.Format("WHL\t{0}", Y > 0 ? 120 : -120));
            // Moving the pivot to the current point makes each further 30 pixels count as another
            // step.
            pivotPosition = pointerEventData.position;
        }
    }
}
