/*
 * Sends key-down and key-up commands for one on-screen key, with the braces stripped from KeyName,
 * and repeats key-down while the key is held. A press sends KD once, darkens the key and plays its
 * sound; after 0.5 s of holding, Update resends KD every 0.05 s if AllowHold is set. Lifting or
 * sliding off sends KU and restores the colour.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class KeyClick : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
{
    public string KeyName;
    public bool AllowHold = true;

    private bool isKeyDown = false;
    private float keyDelay;
    private Image keyImage;
    private Color normal;

    // Use this for initialization
    void Start()
    {
        keyImage = GetComponent<Image>();
        normal = keyImage.color;

        // A blank label is filled from KeyName, so {enter} shows ENTER.
        if (GetComponentInChildren<Text>().text.Length <= 0)
        {
            GetComponentInChildren<Text>().text = KeyName.Trim('{', '}').ToUpper();
        }
    }

    public void OnPointerDown(PointerEventData pointerEventData)
    {
        // isKeyDown stops a second touch from sending another KD before KU.
        if (KeyName.Length <= 0 || isKeyDown == true)
            return;

        keyDelay = Time.time + 0.5f;
        isKeyDown = true;
        ConnectServer.WriteLine("KD\t" + KeyName.Trim('{', '}'));

        // Opaque keys turn grey, and translucent keys get a faint dark overlay.
        if (normal.a == 1)
        {
            keyImage.color = new Color(0.5f, 0.5f, 0.5f, 1);
        }
        else
        {
            keyImage.color = new Color(0, 0, 0, 0.3f);
        }
        GetComponent<AudioSource>().Play();
    }

    public void OnPointerUp(PointerEventData pointerEventData)
    {
        if (KeyName.Length <= 0 || isKeyDown == false)
            return;

        isKeyDown = false;
        ConnectServer.WriteLine("KU\t" + KeyName.Trim('{', '}'));
        keyImage.color = normal;
    }

    public void OnPointerExit(PointerEventData pointerEventData)
    {
        OnPointerUp(pointerEventData);
    }

    void Update()
    {
        if (isKeyDown == true && AllowHold == true && Time.time >= keyDelay)
        {
            ConnectServer.WriteLine("KD\t" + KeyName.Trim('{', '}'));
            keyDelay = Time.time + 0.05f;
        }
    }
}
