/*
 * Plays a list of LeanTween animations on a UI element, where each Anim entry in AniTable gives
 * one tween with its start and end values, duration, delay and easing. When the component is
 * enabled, every IN-kind entry is snapped to its start value and tweened toward its target.
 * SetDisable does the same for the OUT-kind entries, and runs on a timer when AutoDisabled is
 * positive or when another script calls it. An entry may name a GameObject in Deactive, which is
 * stored in the shared Target field and switched off by Complete when the tween ends. Because
 * Target is a single field, the last entry with a Deactive object in a pass decides what every
 * completion callback from that pass turns off.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One tween entry, serializable so AniTable can be filled in the Inspector; each AniType reads
/// only some of the fields.
/// </summary>
[System.Serializable]
public class Anim
{
    public AnimType AniType;
    /// <summary>
    /// Start position, scale or Euler angles, applied at once before the delay begins; the alpha
    /// and color kinds ignore From and To.
    /// </summary>
    public Vector3 From;
    public Vector3 To;
    public float DuringTime;
    public float DelayTime;
    /// <summary>
    /// Target alpha for the COLORIN and COLOROUT kinds, passed to LeanTween.alpha on the
    /// RectTransform.
    /// </summary>
    public float Value;
    /// <summary>
    /// Alpha range for ALPHAIN and ALPHAOUT, fed to the Image through SetAlpha; ColorFrom is also
    /// written at once so the Image holds it during the delay.
    /// </summary>
    public float ColorFrom;
    public float ColorTo;
    public LeanTweenType TweenType;
    public GameObject Deactive;
}

public class AnimUI : MonoBehaviour
{
    public Anim[] AniTable;

    private RectTransform rectTrans;
    private Image tarImage;
    private GameObject Target;
    /// <summary>
    /// Seconds after enabling until SetDisable runs the OUT tweens; zero or less means other code
    /// has to start them.
    /// </summary>
    public float AutoDisabled;

    private void Awake()
    {
        // Both components are fetched once; the Image is only read by the alpha kinds, so it must
        // exist only if the table has alpha entries.
        rectTrans = GetComponent<RectTransform>();
        tarImage = GetComponent<Image>();
    }

    private void OnEnable()
    {
        // Reset on each enable so that only entries from this pass can set the object Complete
        // turns off.
        Target = null;

        if (AutoDisabled > 0)
        {
            // Invoke finds the method by its name string, so renaming SetDisable would silently
            // stop the auto-hide.
            Invoke("SetDisable", AutoDisabled);
        }

        // OUT kinds and NONE match no branch here and are skipped.
        for (int i = 0; i < AniTable.Length; ++i)
        {
            if (AniTable[i].AniType == AnimType.MOVEIN)
            {
                // The start is written to anchoredPosition, dropping z, while the tween itself
                // moves localPosition toward To.
                rectTrans.anchoredPosition = AniTable[i].From;
                LTDescr lt = LeanTween.moveLocal(gameObject, AniTable[i].To, AniTable[i].DuringTime).setDelay(AniTable[i].DelayTime).setEase(AniTable[i].TweenType);

                // Unity's object test treats an unassigned or destroyed Deactive as false, so such
                // entries get no completion callback.
                if (AniTable[i].Deactive)
                {
                    Target = AniTable[i].Deactive;
                    // Complete reads Target when the tween ends, not now, so a later entry in this
                    // loop can change which object it disables.
                    lt.setOnComplete(Complete);
                }

            }
            else if (AniTable[i].AniType == AnimType.SCALEIN)
            {
                rectTrans.localScale = AniTable[i].From;
                LTDescr lt = LeanTween.scale(gameObject, AniTable[i].To, AniTable[i].DuringTime).setDelay(AniTable[i].DelayTime).setEase(AniTable[i].TweenType);

                if (AniTable[i].Deactive)
                {
                    Target = AniTable[i].Deactive;
                    lt.setOnComplete(Complete);
                }
            }
            else if (AniTable[i].AniType == AnimType.ALPHAIN)
            {
                // Alpha kinds tween a plain float and write it to the Image each frame through
                // SetAlpha, leaving the RGB untouched.
                Color c = tarImage.color;
                c.a = AniTable[i].ColorFrom;
                tarImage.color = c;
                LTDescr lt = LeanTween.value(AniTable[i].ColorFrom, AniTable[i].ColorTo, AniTable[i].DuringTime).setDelay(AniTable[i].DelayTime).setEase(AniTable[i].TweenType).setOnUpdate(SetAlpha);

                if (AniTable[i].Deactive)
                {
                    Target = AniTable[i].Deactive;
                    lt.setOnComplete(Complete);
                }
            }
            else if (AniTable[i].AniType == AnimType.COLORIN)
            {
                // Unlike the alpha kinds, this sets no start value and tweens from the current
                // alpha to Value.
                LTDescr lt = LeanTween.alpha(rectTrans, AniTable[i].Value, AniTable[i].DuringTime).setDelay(AniTable[i].DelayTime).setEase(AniTable[i].TweenType);

                if (AniTable[i].Deactive)
                {
                    Target = AniTable[i].Deactive;
                    lt.setOnComplete(Complete);
                }
            }
            else if (AniTable[i].AniType == AnimType.ROTATEIN)
            {
                // Rotation is set in world space from the Euler angles in From before
                // LeanTween.rotate turns toward To.
                rectTrans.rotation = Quaternion.Euler(AniTable[i].From);
                LTDescr lt = LeanTween.rotate(gameObject, AniTable[i].To, AniTable[i].DuringTime).setDelay(AniTable[i].DelayTime).setEase(AniTable[i].TweenType);

                if (AniTable[i].Deactive)
                {
                    Target = AniTable[i].Deactive;
                    lt.setOnComplete(Complete);
                }
            }
        }
    }

    /// <summary>
    /// Color is a struct, so the value is copied, only its alpha is replaced, and it is written
    /// back.
    /// </summary>
    private void SetAlpha(float value)
    {
        Color c = tarImage.color;
        c.a = value;
        tarImage.color = c;
    }

    private void OnDisable()
    {

    }

    /// <summary>
    /// Completion callback shared by all tweens that have a Deactive object; it disables whatever
    /// Target holds when it fires and skips null.
    /// </summary>
    private void Complete()
    {
        if (Target)
        {
            Target.SetActive(false);
        }
    }

    /// <summary>
    /// Starts the OUT tweens the same way OnEnable starts the IN ones; it never deactivates this
    /// object itself, only a Deactive entry does that. It is public so ConnectServer.SettingClicked
    /// can play the closing animation.
    /// </summary>
    public void SetDisable()
    {
        for (int i = 0; i < AniTable.Length; ++i)
        {
            if (AniTable[i].AniType == AnimType.MOVEOUT)
            {
                rectTrans.anchoredPosition = AniTable[i].From;
                LTDescr lt = LeanTween.moveLocal(gameObject, AniTable[i].To, AniTable[i].DuringTime).setDelay(AniTable[i].DelayTime).setEase(AniTable[i].TweenType);

                if (AniTable[i].Deactive)
                {
                    Target = AniTable[i].Deactive;
                    lt.setOnComplete(Complete);
                }
            }
            else if (AniTable[i].AniType == AnimType.SCALEOUT)
            {
                rectTrans.localScale = AniTable[i].From;
                LTDescr lt = LeanTween.scale(gameObject, AniTable[i].To, AniTable[i].DuringTime).setDelay(AniTable[i].DelayTime).setEase(AniTable[i].TweenType);

                if (AniTable[i].Deactive)
                {
                    Target = AniTable[i].Deactive;
                    lt.setOnComplete(Complete);
                }
            }
            else if (AniTable[i].AniType == AnimType.ALPHAOUT)
            {
                Color c = tarImage.color;
                c.a = AniTable[i].ColorFrom;
                tarImage.color = c;
                LTDescr lt = LeanTween.value(AniTable[i].ColorFrom, AniTable[i].ColorTo, AniTable[i].DuringTime).setDelay(AniTable[i].DelayTime).setEase(AniTable[i].TweenType).setOnUpdate(SetAlpha);

                if (AniTable[i].Deactive)
                {
                    Target = AniTable[i].Deactive;
                    lt.setOnComplete(Complete);
                }
            }
            else if (AniTable[i].AniType == AnimType.COLOROUT)
            {
                LTDescr lt = LeanTween.alpha(rectTrans, AniTable[i].Value, AniTable[i].DuringTime).setDelay(AniTable[i].DelayTime).setEase(AniTable[i].TweenType);

                if (AniTable[i].Deactive)
                {
                    Target = AniTable[i].Deactive;
                    lt.setOnComplete(Complete);
                }
            }
            else if (AniTable[i].AniType == AnimType.ROTATEOUT)
            {
                rectTrans.rotation = Quaternion.Euler(AniTable[i].From);
                LTDescr lt = LeanTween.rotate(gameObject, AniTable[i].To, AniTable[i].DuringTime).setDelay(AniTable[i].DelayTime).setEase(AniTable[i].TweenType);

                if (AniTable[i].Deactive)
                {
                    Target = AniTable[i].Deactive;
                    lt.setOnComplete(Complete);
                }
            }
        }
    }
}
