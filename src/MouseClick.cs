/*
 * Maps a touch on one mouse button to its DownMsg and UpMsg commands, darkening the button and
 * playing a sound while it is pressed. isClick makes sure UpMsg is sent once per press, whether
 * the finger lifts or slides off.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class MouseClick : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler, IPointerExitHandler
{
    public string DownMsg;
    public string UpMsg;

    private Image keyImage;
    private Color normal;
    private bool isClick;

    // Use this for initialization
    void Start()
    {
        keyImage = GetComponent<Image>();
        normal = keyImage.color;
    }

    public void OnPointerDown(PointerEventData pointerEventData)
    {
        ConnectServer.WriteLine(DownMsg);
        // Halves each RGB channel; the three-argument Color constructor sets alpha to 1, so the
        // pressed state is always opaque.
        keyImage.color = new Color(normal.r * 0.5f, normal.g * 0.5f, normal.b * 0.5f);
        isClick = true;
        GetComponent<AudioSource>().Play();
    }

    public void OnPointerUp(PointerEventData pointerEventData)
    {
        if (isClick == true)
        {
            ConnectServer.WriteLine(UpMsg);
            keyImage.color = normal;
            isClick = false;
        }
    }

    public void OnPointerExit(PointerEventData pointerEventData)
    {
        if (isClick == true)
        {
            ConnectServer.WriteLine(UpMsg);
            keyImage.color = normal;
            isClick = false;
        }
    }

    public void OnDrag(PointerEventData pointerEventData)
    {

    }
}
