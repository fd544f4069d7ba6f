/*
 * Builds the app's UI tree in code under one root named Main and keeps that root inactive until
 * every field is wired. Child and Add create named children with their components in a set order.
 * Panel also sets whether a child starts shown, and Animate attaches AnimUI with entries made by
 * Step. Touch imitates a finger by calling the pointer and drag interfaces on every matching
 * component of one object, with no raycast and no passing to parents. Drag spreads its moves over
 * frames through a callback that the caller supplies.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Builds in code the objects that the app's scene holds, wired as the scene wires them, under an
/// inactive Main that is then activated. Art is blank: images are plain colours.
/// </summary>
public static class Scene
{
    public static ConnectServer Build()
    {
        GameObject main = new GameObject("Main");
        // Main is made inactive before any component is added, so no script gets Awake or OnEnable
        // while its fields are still unset. They get them only when Main is activated at the end.
        main.SetActive(false);
        ConnectServer server = main.AddComponent<ConnectServer>();
        server.TimeText = Add<Text>(main, "Time");
        server.SettingButton = Add<Toggle>(main, "Setting");
        // The listener ignores the new value, so every tap on Setting calls SettingClicked,
        // whether the toggle turned on or off.
        server.SettingButton.onValueChanged.AddListener(isOn => server.SettingClicked());
        Add<MouseControl>(main, "Pad", typeof(Image));
        Add<WheelControl>(main, "Wheel", typeof(Image));
        MouseButton(main, "Left", "LBD", "LBU");
        MouseButton(main, "Right", "RBD", "RBU");
        Key(main, "Enter", "{enter}", 1);
        Key(main, "Space", "{space}", 0.5f);

        // The zoom pads start hidden, and the MouseZoom and KeyZoom buttons below only activate
        // them.
        server.MouseZoomPad = Panel(main, "MouseZoomPad", false);
        Add<MouseControl>(server.MouseZoomPad, "ZoomPad", typeof(Image));
        server.KeyZoomPad = Panel(main, "KeyZoomPad", false);
        Key(server.KeyZoomPad, "Tab", "{tab}", 1);
        Add<Button>(main, "MouseZoom").onClick.AddListener(() => server.MouseZoomPad.SetActive(true));
        Add<Button>(main, "KeyZoom").onClick.AddListener(() => server.KeyZoomPad.SetActive(true));

        // ConnectPanel is the only panel here that starts active.
        server.ConnectPanel = Panel(main, "ConnectPanel", true);
        server.MyAddress = Add<InputField>(server.ConnectPanel, "Address");
        server.ConnectButton = Add<Button>(server.ConnectPanel, "Connect");

        server.SettingPanel = Panel(main, "SettingPanel", false);
        // The settings panel slides in from 300 px to the right over 0.3 s and slides back out the
        // same way. Only the out step passes the panel itself as Deactive.
        Animate(server.SettingPanel, 0,
            Step(AnimType.MOVEIN, new Vector3(300, 0, 0), new Vector3(0, 0, 0), 0.3f, null),
            Step(AnimType.MOVEOUT, new Vector3(0, 0, 0), new Vector3(300, 0, 0), 0.3f, server.SettingPanel));
        Add<Button>(server.SettingPanel, "Home").onClick.AddListener(server.OpenHome);
        Add<Button>(server.SettingPanel, "Quit").onClick.AddListener(server.QuitGame);
        Add<ClientMessage>(server.SettingPanel, "Disconnect", typeof(Button)).Command = "DISCONNECT";

        server.AlertPanel = Panel(main, "AlertPanel", false);
        Animate(server.AlertPanel, 3,
            Step(AnimType.SCALEIN, new Vector3(0, 0, 0), new Vector3(1, 1, 1), 0.2f, null),
            Step(AnimType.SCALEOUT, new Vector3(1, 1, 1), new Vector3(0, 0, 0), 0.2f, server.AlertPanel));
        Add<Text>(server.AlertPanel, "Title").text = "Notice";
        Add<Text>(server.AlertPanel, "Message");

        server.AdsPanel = Panel(main, "AdsPanel", false, typeof(Image));
        // The ads panel fades its Image alpha from 0 to 1 through ColorFrom and ColorTo, which
        // Step does not set, so this entry is built by hand.
        Animate(server.AdsPanel, 0, new Anim { AniType = AnimType.ALPHAIN, ColorFrom = 0, ColorTo = 1, DuringTime = 0.3f });
        Add<Button>(server.AdsPanel, "Watch").onClick.AddListener(server.ShowAds);

        main.SetActive(true);
        return server;
    }

    /// <summary>
    /// Makes a child of parent holding the components in that order.
    /// </summary>
    private static GameObject Child(GameObject parent, string name, params Type[] components)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent.transform);
        foreach (Type type in components)
        {
            go.AddComponent(type);
        }
        return go;
    }

    private static T Add<T>(GameObject parent, string name, params Type[] others) where T : Component
    {
        // The extra types are added first and T last, after the RectTransform that every new
        // object gets. For example, Add<KeyClick>(p, "Enter", Image, AudioSource) gives
        // RectTransform, Image, AudioSource, KeyClick.
        return Child(parent, name, others.Append(typeof(T)).ToArray()).GetComponent<T>();
    }

    private static GameObject Panel(GameObject parent, string name, bool active, params Type[] components)
    {
        GameObject panel = Child(parent, name, components);
        // A panel that starts inactive keeps its scripts un-awoken when Main is activated, until
        // the panel itself is shown.
        panel.SetActive(active);
        return panel;
    }

    private static void MouseButton(GameObject parent, string name, string down, string up)
    {
        MouseClick button = Add<MouseClick>(parent, name, typeof(Image), typeof(AudioSource));
        button.DownMsg = down;
        button.UpMsg = up;
    }

    private static void Key(GameObject parent, string name, string keyName, float alpha)
    {
        KeyClick key = Add<KeyClick>(parent, name, typeof(Image), typeof(AudioSource));
        key.KeyName = keyName;
        // The alpha sets the key's Image: Enter and Tab are opaque, and Space is half transparent.
        key.GetComponent<Image>().color = new Color(1, 1, 1, alpha);
        // The label child is named after the key, such as "EnterLabel", and its text starts empty.
        Add<Text>(key.gameObject, name + "Label");
    }

    private static void Animate(GameObject panel, float autoDisabled, params Anim[] steps)
    {
        AnimUI anim = panel.AddComponent<AnimUI>();
        anim.AniTable = steps;
        anim.AutoDisabled = autoDisabled;
    }

    private static Anim Step(AnimType type, Vector3 from, Vector3 to, float time, GameObject deactive)
        => new Anim { AniType = type, From = from, To = to, DuringTime = time, Deactive = deactive };
}

/// <summary>
/// A finger's gestures, sent to the handlers of an object's components as the event system sends them.
/// </summary>
public static class Touch
{
    private static void Send<T>(GameObject target, float x, float y, Action<T, PointerEventData> handler)
    {
        foreach (T h in target.GetComponents<T>())
        {
            // Each handler gets a fresh event, so one handler's changes to it never reach the
            // next. Only position is set.
            handler(h, new PointerEventData { position = new Vector2(x, y) });
        }
    }

    public static void Down(GameObject target) => Send<IPointerDownHandler>(target, 0, 0, (h, e) => h.OnPointerDown(e));

    public static void Up(GameObject target) => Send<IPointerUpHandler>(target, 0, 0, (h, e) => h.OnPointerUp(e));

    public static void Exit(GameObject target) => Send<IPointerExitHandler>(target, 0, 0, (h, e) => h.OnPointerExit(e));

    public static void Tap(GameObject target)
    {
        Down(target);
        Up(target);
        // The click comes after Up, as in a real tap. Button and Toggle react only to the click.
        Send<IPointerClickHandler>(target, 0, 0, (h, e) => h.OnPointerClick(e));
    }

    public static void Begin(GameObject target) => Send<IBeginDragHandler>(target, 0, 0, (h, e) => h.OnBeginDrag(e));

    public static void Move(GameObject target, float x, float y) => Send<IDragHandler>(target, x, y, (h, e) => h.OnDrag(e));

    public static void End(GameObject target, float x, float y) => Send<IEndDragHandler>(target, x, y, (h, e) => h.OnEndDrag(e));

    /// <summary>
    /// Drags from (0, 0) by (dx, dy), at most 5 px a move and one move a frame.
    /// </summary>
    public static void Drag(GameObject target, float dx, float dy, Action frame)
    {
        Begin(target);
        // The number of moves is the larger axis divided by 5, rounded up, with a minimum of 1.
        // For example, dx 12 and dy -3 give 3 moves, to (4, -1), (8, -2) and (12, -3). A (0, 0)
        // drag still makes one move.
        int moves = (int)Math.Max(1, Math.Ceiling(Math.Max(Math.Abs(dx), Math.Abs(dy)) / 5));
        for (int i = 1; i <= moves; i++)
        {
            Move(target, dx * i / moves, dy * i / moves);
            // A frame runs after each move, so time passes between moves.
            frame();
        }
        // End reports the full offset, which the last move has already reached.
        End(target, dx, dy);
    }
}
