/*
 * Drives the console-hosted scene through its jobs frame by frame, with a loopback UdpClient
 * playing the PC server. Launch builds the scene and points it at that client's port. Received
 * drains what the phone sent and records the phone's endpoint, and Reply answers that endpoint and
 * steps the engine so the reply is handled. Every test starts from Engine.Reset and a fresh
 * PlayerPrefs file. Tests run one at a time because the engine, the ads stub and PlayerPrefs are
 * static state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One test a job of shared/jobs.md, through the scene that the console host builds, with frames of
/// 1/16 s. A UdpClient on 127.0.0.1 stands where the PC's server would.
/// </summary>
public class JobTests : IDisposable
{
    /// <summary>
    /// Each engine step advances 1/16 s, so Run(0.25f) is 4 frames and Run(2) is 32.
    /// </summary>
    private const float Frame = 1f / 16;
    /// <summary>
    /// Port 0 lets the OS pick a free port; Launch copies it into server.port so the phone sends
    /// here.
    /// </summary>
    private readonly UdpClient pc = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
    /// <summary>
    /// Stays null until Received reads a datagram, so Reply works only after a Received that got
    /// one.
    /// </summary>
    private IPEndPoint phone;
    private ConnectServer server;

    public JobTests()
    {
        // xUnit makes a new instance per test, so this reset and the temp file isolate the tests'
        // saved time.
        Engine.Reset();
        PlayerPrefs.FilePath = Path.GetTempFileName();
    }

    public void Dispose()
    {
        // Advertisement.Ready is static, and a test that sets it would otherwise leak it into the
        // next.
        Advertisement.Ready = false;
        Application.Quit();
        pc.Dispose();
        File.Delete(PlayerPrefs.FilePath);
    }

    private static GameObject Find(string name) => GameObject.Find(name);

    private static string TextOf(string name) => Find(name).GetComponent<Text>().text;

    private static void Run(float seconds)
    {
        for (float t = 0; t < seconds; t += Frame)
        {
            Engine.Step(Frame);
        }
    }

    /// <summary>
    /// Reads the message from the alert panel's second child.
    /// </summary>
    private string Alert => server.AlertPanel.transform.GetChild(1).GetComponent<Text>().text;

    private void Launch()
    {
        server = Scene.Build();
        server.port = ((IPEndPoint)pc.Client.LocalEndPoint).Port;
        Find("Address").GetComponent<InputField>().text = "127.0.0.1";
        // One step lets the new scene run its first frame before any assertion.
        Run(Frame);
    }

    private string[] Received()
    {
        // Gives loopback datagrams sent during the last frames time to arrive before Available is
        // polled.
        Thread.Sleep(20);
        List<string> got = new List<string>();
        while (pc.Available > 0)
        {
            got.Add(Encoding.ASCII.GetString(pc.Receive(ref phone)));
        }
        return got.ToArray();
    }

    private void Reply(string text)
    {
        pc.Send(Encoding.ASCII.GetBytes(text), phone);
        // The sleep lets the datagram reach the phone's socket; the two frames let the scene read
        // and act on it.
        Thread.Sleep(20);
        Run(2 * Frame);
    }

    private void Connect()
    {
        Launch();
        Touch.Tap(Find("Connect"));
        Run(0.25f);
        Assert.Equal(new[] { "CONNECT" }, Received());
        // Version 100 is accepted and hides the connect panel; the wrong-version test shows 99
        // being refused.
        Reply("CONNECTED\t100");
        Assert.Null(Find("ConnectPanel"));
    }

    [Fact]
    public void LaunchCountsDownThirtyMinutesAndCarriesTheRestOver()
    {
        Launch();
        Assert.Equal("00:30:00", TextOf("Time"));
        // -1 is Unity's SleepTimeout.NeverSleep, so the screen stays on while the timer runs.
        Assert.Equal(-1, Screen.sleepTimeout);
        Run(2);
        Assert.Equal("00:29:58", TextOf("Time"));
        Application.Quit();
        // Launch's frame plus Run(2) is 33 frames, 2.0625 s, so 1800 - 2.0625 = 1797.9375 is
        // saved.
        Assert.Equal(1797.9375f, PlayerPrefs.GetFloat("REMAINING", 0));

        Engine.Reset();
        Launch();
        // The relaunch resumes from the saved 1797.9375 s rather than a fresh 30 minutes.
        Assert.Equal("00:29:57", TextOf("Time"));
    }

    [Fact]
    public void ConnectedPhoneSendsInOrderUntilTheServerDisconnects()
    {
        Connect();
        Touch.Tap(Find("Enter"));
        Touch.Tap(Find("Left"));
        Run(0.5f);
        Assert.Equal(new[] { "KD\tenter", "KU\tenter", "LBD", "LBU" }, Received());

        Touch.Tap(Find("Setting"));
        Touch.Tap(Find("KeyZoom"));
        Run(0.5f);
        // A server DISCONNECT closes the open setting panel and zoomed key pad as well as showing
        // the connect panel.
        Reply("DISCONNECT");
        Assert.NotNull(Find("ConnectPanel"));
        Assert.Null(Find("SettingPanel"));
        Assert.Null(Find("KeyZoomPad"));
    }

    [Fact]
    public void ConnectWithoutAnswerWrongVersionOrNoAddressAlerts()
    {
        Launch();
        Touch.Tap(Find("Connect"));
        Run(2.25f);
        // With no answer the phone sends CONNECT four times within 2.25 s before giving up with
        // the alert.
        Assert.Equal(new[] { "CONNECT", "CONNECT", "CONNECT", "CONNECT" }, Received());
        Assert.Equal("Please check your server is running", Alert);

        Touch.Tap(Find("Connect"));
        Run(2 * Frame);
        Assert.Equal(new[] { "CONNECT" }, Received());
        Reply("CONNECTED\t99");
        Assert.StartsWith("Sorry version incorrect", Alert);
        Assert.NotNull(Find("ConnectPanel"));

        Find("Address").GetComponent<InputField>().text = "";
        Touch.Tap(Find("Connect"));
        Run(2.25f);
        // An empty address sends nothing but ends in the same alert as a silent server.
        Assert.Empty(Received());
        Assert.Equal("Please check your server is running", Alert);
    }

    [Fact]
    public void KeysSendDownRepeatAndUpAndRestoreTheirColours()
    {
        Connect();
        GameObject enter = Find("Enter");
        GameObject space = Find("Space");
        Assert.Equal("ENTER", TextOf("EnterLabel"));
        Touch.Down(enter);
        Touch.Down(space);
        // While down, Enter turns grey and Space turns translucent black; on release Space returns
        // to half-transparent white.
        Assert.Equal(new Color(0.5f, 0.5f, 0.5f), enter.GetComponent<Image>().color);
        Assert.Equal(new Color(0, 0, 0, 0.3f), space.GetComponent<Image>().color);
        Touch.Up(space);
        Assert.Equal(new Color(1, 1, 1, 0.5f), space.GetComponent<Image>().color);
        Run(0.25f);
        Assert.Equal(new[] { "KD\tenter", "KD\tspace", "KU\tspace" }, Received());

        // A held key keeps resending KD for as long as it is down, so half a second gives more
        // than one.
        Run(0.5f);
        string[] held = Received();
        Assert.True(held.Length > 1);
        Assert.All(held, m => Assert.Equal("KD\tenter", m));
        Touch.Up(enter);
        // Release followed by exit must produce a single KU, not one for each event.
        Touch.Exit(enter);
        Run(0.25f);
        Assert.Equal(new[] { "KU\tenter" }, Received());
        Assert.Equal(new Color(1, 1, 1), enter.GetComponent<Image>().color);

        // The zoomed key pad's keys send the same KD/KU pair as the main pad.
        Touch.Tap(Find("KeyZoom"));
        Run(Frame);
        Touch.Tap(Find("Tab"));
        Run(0.25f);
        Assert.Equal(new[] { "KD\ttab", "KU\ttab" }, Received());
    }

    [Fact]
    public void MouseButtonSendsUpOnceForReleaseAndExit()
    {
        Connect();
        GameObject left = Find("Left");
        Touch.Down(left);
        Assert.Equal(new Color(0.5f, 0.5f, 0.5f), left.GetComponent<Image>().color);
        Touch.Up(left);
        Touch.Exit(left);
        Run(0.25f);
        Assert.Equal(new[] { "LBD", "LBU" }, Received());
        Assert.Equal(new Color(1, 1, 1), left.GetComponent<Image>().color);
    }

    [Fact]
    public void TouchpadsSendOffsetsFromTheDragStart()
    {
        Connect();
        Touch.Tap(Find("MouseZoom"));
        foreach (string name in new[] { "Pad", "ZoomPad" })
        {
            GameObject pad = Find(name);
            Touch.Begin(pad);
            Touch.Move(pad, 10, 4);
            Touch.Move(pad, 10, 4);
            Touch.End(pad, 10, 4);
            Run(0.25f);
            // The y offset is negated, and the second move to the same point adds no second MDN.
            Assert.Equal(new[] { "MST", "MDN\t10\t-4", "MUP" }, Received());
        }
    }

    [Fact]
    public void WheelStepsEveryThirtyPixels()
    {
        Connect();
        // A 65-pixel drag yields exactly two wheel steps of 120 each way, with the sign following
        // the drag direction.
        Touch.Drag(Find("Wheel"), 0, 65, () => Run(Frame));
        Touch.Drag(Find("Wheel"), 0, -65, () => Run(Frame));
        Run(0.25f);
        Assert.Equal(new[] { "WHL\t120", "WHL\t120", "WHL\t-120", "WHL\t-120" }, Received());
    }

    [Fact]
    public void CommandButtonSendsItsCommand()
    {
        Connect();
        Touch.Tap(Find("Setting"));
        Run(Frame);
        Touch.Tap(Find("Disconnect"));
        Run(0.25f);
        Assert.Equal(new[] { "DISCONNECT" }, Received());
    }

    [Fact]
    public void SettingGearOpensAndClosesThePanel()
    {
        Launch();
        GameObject gear = Find("Setting");
        Touch.Tap(gear);
        Run(0.5f);
        Assert.Equal(new Vector3(0, 0, -90), gear.transform.rotation.eulerAngles);
        Assert.Equal(new Vector3(0, 0, 0), Find("SettingPanel").transform.localPosition);

        Touch.Tap(gear);
        Run(0.5f);
        Assert.Equal(new Vector3(0, 0, 0), gear.transform.rotation.eulerAngles);
        Assert.Null(Find("SettingPanel"));
    }

    [Fact]
    public void OutOfTimeOnlyAFinishedAdGrantsMore()
    {
        // Starting with 1 s left makes the time run out within the 1.25 s run.
        PlayerPrefs.SetFloat("REMAINING", 1);
        Launch();
        Run(1.25f);
        Assert.NotNull(Find("AdsPanel"));
        Assert.Equal("00:00", TextOf("Time"));
        Touch.Tap(Find("Connect"));
        Run(0.25f);
        // Out of time, Connect is blocked with this alert and sends no datagram.
        Assert.Equal("Advertisement is not ready", Alert);
        Assert.Empty(Received());

        Advertisement.Ready = true;
        Advertisement.Result = ShowResult.Skipped;
        Touch.Tap(Find("Watch"));
        // A skipped ad grants nothing, so the deadline stays at 1.
        Assert.Equal(1, ConnectServer.RemainTime);
        Advertisement.Result = ShowResult.Finished;
        Touch.Tap(Find("Watch"));
        Assert.Null(Find("AdsPanel"));
        // RemainTime is an absolute deadline on Time.time, while PlayerPrefs stores only the 1800
        // s granted.
        Assert.Equal(Time.time + 1800, ConnectServer.RemainTime);
        Assert.Equal(1800, PlayerPrefs.GetFloat("REMAINING", 0));
    }

    [Fact]
    public void EscapeQuitsAndSavesTheSecondsLeft()
    {
        Connect();
        Input.Held.Add(KeyCode.Escape);
        Run(Frame);
        Assert.True(Engine.Quitting);
        Assert.NotNull(Find("ConnectPanel"));
        // The saved seconds leave out the frame in which Escape was seen.
        Assert.Equal(1800 - (Time.time - Frame), PlayerPrefs.GetFloat("REMAINING", 0));
    }

    [Fact]
    public void HomeOpensTheHomePage()
    {
        Launch();
        Touch.Tap(Find("Setting"));
        Run(Frame);
        // The console host prints OpenURL calls, so output is captured and Console.Out is restored
        // before asserting.
        TextWriter console = Console.Out;
        StringWriter printed = new StringWriter();
        Console.SetOut(printed);
        Touch.Tap(Find("Home"));
        Console.SetOut(console);
        Assert.Contains("OpenURL https://remote-home.example/remotepc", printed.ToString());
    }

    [Fact]
    public void PanelAnimationsPlayInAndOutStepsAndHide()
    {
        GameObject root = new GameObject("Root");
        // Building under an inactive root keeps both animations from starting until their tables
        // and delays are set.
        root.SetActive(false);
        AnimUI moved = Animated(root, 0, Step(AnimType.MOVEIN, new Vector3(5, 6, 0)), Step(AnimType.MOVEOUT, new Vector3(7, 8, 0)),
            Step(AnimType.SCALEIN, new Vector3(2, 2, 2)), Step(AnimType.SCALEOUT, new Vector3(3, 3, 3)),
            Step(AnimType.ALPHAIN, default, 0.5f), Step(AnimType.ALPHAOUT, default, 0.25f),
            Step(AnimType.ROTATEIN, new Vector3(0, 0, 45)), Step(AnimType.ROTATEOUT, new Vector3(0, 0, 90)));
        // Index 7 is the ROTATEOUT step, so rotation lags the other out steps by half a second and
        // then hides the object.
        moved.AniTable[7].DelayTime = 0.5f;
        moved.AniTable[7].Deactive = moved.gameObject;
        // With AutoDisabled 1 this object needs no SetDisable: it is still shown at 1 s, and by
        // 1.5 s it has faded to 0.75 and hidden itself.
        AnimUI tinted = Animated(root, 1, new Anim { AniType = AnimType.COLORIN, Value = 0.25f, DuringTime = 0.25f },
            new Anim { AniType = AnimType.COLOROUT, Value = 0.75f, DuringTime = 0.25f });
        tinted.AniTable[1].Deactive = tinted.gameObject;
        root.SetActive(true);
        Run(0.5f);
        // After 0.5 s every IN step has reached its target.
        Assert.Equal((new Vector3(5, 6, 0), new Vector3(2, 2, 2), 0.5f, new Vector3(0, 0, 45), true), Pose(moved));
        Assert.Equal(0.25f, Pose(tinted).alpha);

        moved.SetDisable();
        Run(0.5f);
        // Half a second after SetDisable the undelayed out steps are done, but rotation is still
        // waiting on its delay.
        Assert.Equal((new Vector3(7, 8, 0), new Vector3(3, 3, 3), 0.25f, new Vector3(0, 0, 0), true), Pose(moved));
        Assert.True(Pose(tinted).active);
        Run(0.5f);
        Assert.Equal((new Vector3(0, 0, 90), false), (Pose(moved).rotation, Pose(moved).active));
        Assert.Equal((0.75f, false), (Pose(tinted).alpha, Pose(tinted).active));
    }

    private static AnimUI Animated(GameObject parent, float autoDisabled, params Anim[] steps)
    {
        GameObject go = new GameObject("Animated");
        go.transform.SetParent(parent.transform);
        // The Image is needed because Pose reads alpha from its colour.
        go.AddComponent<Image>();
        AnimUI anim = go.AddComponent<AnimUI>();
        anim.AniTable = steps;
        anim.AutoDisabled = autoDisabled;
        return anim;
    }

    /// <summary>
    /// A 0.25 s step from zero to the target; alpha steps go to alpha.
    /// </summary>
    private static Anim Step(AnimType type, Vector3 to, float alpha = 0)
        => new Anim { AniType = type, To = to, ColorTo = alpha, DuringTime = 0.25f };

    /// <summary>
    /// Packs the pose into one tuple so a single Assert.Equal checks all of it; rotation is
    /// compared as Euler angles.
    /// </summary>
    private static (Vector3 position, Vector3 scale, float alpha, Vector3 rotation, bool active) Pose(AnimUI anim)
    {
        RectTransform t = anim.gameObject.transform;
        return (t.localPosition, t.localScale, anim.GetComponent<Image>().color.a, t.rotation.eulerAngles, anim.gameObject.activeSelf);
    }
}
