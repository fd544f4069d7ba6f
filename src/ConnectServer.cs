/*
 * Runs the UDP link from the phone to the server and the connect, settings and ad-timer UI around
 * it, and serves as the static Instance that every input script writes to. Commands are queued by
 * the static WriteLine and sent one per frame by the PacketUDP coroutine, which also reads any
 * waiting datagram and passes it to CommandProcess. Connecting opens a fresh socket and queues
 * CONNECT several times. A CONNECTED reply with the expected version hides ConnectPanel, while
 * Disconnect restores the panels, empties the queue and closes the socket. A countdown kept in
 * PlayerPrefs gates connecting: when it runs out the ad panel appears, and a finished rewarded
 * video adds AdsTimer seconds.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Advertisements;

public class ConnectServer : MonoBehaviour
{
    /// <summary>
    /// Default text shown in MyAddress; sends take their address from MyAddress.text, not from this
    /// field.
    /// </summary>
    private string addr = "192.168.1.64";
    public int port = 31987;
    private Byte[] buffer = new Byte[65535];
    private Socket SocketUDP;
    private IPEndPoint endPoint;
    private int recvlen;
    public static ConnectServer Instance;

    public Button ConnectButton;
    public Toggle SettingButton;

    public GameObject ConnectPanel;
    public GameObject SettingPanel;
    public GameObject AlertPanel;
    public GameObject AdsPanel;

    public GameObject MouseZoomPad;
    public GameObject KeyZoomPad;

    public InputField MyAddress;
    public Text TimeText;

    /// <summary>
    /// Outgoing command queue; PacketUDP removes the head only after the whole string was sent, so
    /// a failed send is retried next frame.
    /// </summary>
    public List<string> SendText = new List<string>();

    private ShowOptions ShowOpt = new ShowOptions();
    /// <summary>
    /// Seconds of use granted at first launch and per finished video; 1800 is 30 minutes.
    /// </summary>
    private float AdsTimer = 1800f;
    /// <summary>
    /// Absolute Time.time at which the countdown ends, not a duration.
    /// </summary>
    public static float RemainTime;

    private Coroutine connectRoutine;

    // Use this for initialization
    void Awake()
    {
        // The static WriteLine used by every input script goes through this reference.
        Instance = this;
        MyAddress.text = addr;
        // Keeps the screen on while the phone is used as a remote.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        // The stored value is seconds left, and adding Time.time makes it a deadline; for example,
        // 600 saved and Time.time 2 gives RemainTime 602.
        RemainTime = Time.time + PlayerPrefs.GetFloat("REMAINING", AdsTimer);
        PlayerPrefs.SetFloat("REMAINING", Mathf.Max(0, RemainTime - Time.time));
    }

    private void ShowAlert(string text)
    {
        AlertPanel.SetActive(true);
        // The alert text is expected on the panel's second child, index 1.
        AlertPanel.transform.GetChild(1).GetComponent<Text>().text = text;
    }

    void Start()
    {
        if (Advertisement.isSupported)
        {
            Advertisement.Initialize("YOUR_GAME_ID", false);
        }
        else
        {
            Debug.Log("Platform not supported");
        }

        ConnectButton.onClick.AddListener(ConnectClicked);
        // The send and receive loop runs for the life of this object, whether connected or not.
        StartCoroutine(PacketUDP());
    }

    void FixedUpdate()
    {
        if (Time.time >= RemainTime)
        {
            if (!AdsPanel.activeInHierarchy)
            {
                AdsPanel.SetActive(true);
            }
        }

        // Example: 3725 s left gives Hr 1, Min (3725-3600)/60 = 2 and Sec 125 % 60 = 5, shown as
        // 01:02:05; at zero or below the shorter 00:00 is shown.
        int Remaining = (int)(RemainTime - Time.time);
        if (Remaining <= 0)
        {
            TimeText.text = "00:00";
        }
        else
        {
            int Hr = Remaining / 3600;
            int Min = (Remaining - Hr * 3600) / 60;
            int Sec = (Remaining - Hr * 3600) % 60;
            TimeText.text = string.Format("{0:00}:{1:00}:{2:00}", Hr, Min, Sec);
        }
    }

    /// <summary>
    /// A socket that polls readable but has no bytes available counts as closed; the 1 microsecond
    /// timeout keeps the check from blocking, and null or a socket error counts as not connected.
    /// </summary>
    public bool IsConnected(Socket socket)
    {
        if (socket == null)
        {
            return false;
        }

        try
        {
            return !(socket.Poll(1, SelectMode.SelectRead) && socket.Available == 0);
        }
        catch (SocketException)
        {
            return false;
        }
    }

    /// <summary>
    /// Turns the toggle to -90 degrees when opening and back to 0 when closing, cancelling any
    /// running rotation first; closing plays the panel's AnimUI OUT tweens instead of deactivating
    /// it here.
    /// </summary>
    public void SettingClicked()
    {
        LeanTween.cancel(SettingButton.gameObject);
        LeanTween.rotateZ(SettingButton.gameObject, SettingPanel.activeInHierarchy ? 0 : -90, 0.3f);

        if (!SettingPanel.activeInHierarchy)
        {
            SettingPanel.SetActive(true);
        }
        else
        {
            SettingPanel.GetComponentInChildren<AnimUI>().SetDisable();
        }
    }

    private void ConnectClicked()
    {
        // An expired countdown blocks connecting and offers the video instead.
        if (Time.time >= RemainTime)
        {
            ShowAds();
            return;
        }

        // Stopping the old retry loop keeps two from running at once.
        if (connectRoutine != null)
        {
            StopCoroutine(connectRoutine);
        }
        connectRoutine = StartCoroutine(DoConnect());
    }

    /// <summary>
    /// ++count &lt; 5 gives four attempts 0.5 s apart; an attempt is skipped once a CONNECTED reply
    /// has hidden ConnectPanel, and the alert appears only if it is still shown afterwards.
    /// </summary>
    IEnumerator DoConnect()
    {
        int count = 0;

        while (++count < 5)
        {
            if (ConnectPanel.activeInHierarchy)
            {
                StartConnect();
            }
            yield return new WaitForSeconds(0.5f);
        }

        if (ConnectPanel.activeInHierarchy)
        {
            ShowAlert("Please check your server is running");
        }
    }

    void Update()
    {
        // On Android the back button is reported as Escape, so it quits the app.
        if (Input.GetKey(KeyCode.Escape))
        {
            QuitGame();
        }
    }

    /// <summary>
    /// Skipped or failed videos grant nothing; if time had run out the deadline restarts from now,
    /// so 100 s left becomes 1900 s, while an overdue timer gets a full 1800 s.
    /// </summary>
    void GetFreeMoneyResult(ShowResult result)
    {
        if (result == ShowResult.Finished)
        {
            if (Time.time >= RemainTime)
            {
                RemainTime = Time.time;
            }

            RemainTime += AdsTimer;
            PlayerPrefs.SetFloat("REMAINING", Mathf.Max(0, RemainTime - Time.time));
            AdsPanel.SetActive(false);
        }
    }

    public void ShowAds()
    {
        if (Advertisement.IsReady())
        {
            ShowOpt.resultCallback = GetFreeMoneyResult;
            Advertisement.Show("rewardedVideo", ShowOpt);
        }
        else
        {
            ShowAlert("Advertisement is not ready");
        }
    }

    /// <summary>
    /// Each attempt first drops the previous socket, which also reopens ConnectPanel and clears the
    /// queue, then makes a new UDP socket and queues CONNECT for PacketUDP's next pass.
    /// </summary>
    public void StartConnect()
    {
        try
        {
            Disconnect();

            addr = MyAddress.text;
            SocketUDP = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            WriteLine("CONNECT");
        }
        catch (Exception)
        {
            Disconnect();
        }
    }

    /// <summary>
    /// Replies are tab-separated; CONNECTED must carry version 100 in its second field, any other
    /// version disconnects with an update message, and unknown commands are ignored.
    /// </summary>
    public void CommandProcess(string command)
    {
        string[] Parse = command.Split('\t');

        if (Parse[0].Equals("CONNECTED"))
        {
            if (!Parse[1].Equals("100"))
            {
                Disconnect();
                ShowAlert("Sorry version incorrect.\nUpdate your Mobile App or Server Program.");
            }
            else
            {
                ConnectPanel.SetActive(false);
            }
        }
        else if (Parse[0].Equals("DISCONNECT"))
        {
            Disconnect();
        }
    }

    /// <summary>
    /// At most one queued command is sent and one receive handled per frame, so a burst of drag
    /// messages drains over several frames; the endpoint is rebuilt from the address field on each
    /// send, and a send error leaves the item queued.
    /// </summary>
    IEnumerator PacketUDP()
    {
        while (true)
        {
            if (SendText.Count > 0)
            {
                // ASCII encoding replaces any non-ASCII character with '?'.
                byte[] writeBuffer = System.Text.Encoding.ASCII.GetBytes(SendText[0]);

                try
                {
                    IPAddress serverAdd = IPAddress.Parse(Instance.MyAddress.text);
                    Instance.endPoint = new IPEndPoint(serverAdd, Instance.port);
                    int retval = Instance.SocketUDP.SendTo(writeBuffer, Instance.endPoint);
                    if (retval == writeBuffer.Length)
                    {
                        SendText.RemoveAt(0);
                    }
                }
                catch (Exception)
                {
                }
            }

            if (SocketUDP != null && SocketUDP.Available > 0)
            {
                try
                {
                    byte[] block = new byte[SocketUDP.Available];
                    SocketUDP.Receive(block);
                    string receivedText = System.Text.Encoding.ASCII.GetString(block, 0, block.Length);
                    CommandProcess(receivedText);
                }
                catch (Exception)
                {
                    // A receive error is treated as a lost link.
                    Disconnect();
                }
            }
            yield return null;
        }
    }

    /// <summary>
    /// Only queues the command; empty strings are dropped, so an empty DownMsg or UpMsg sends
    /// nothing.
    /// </summary>
    public static void WriteLine(string text_to_send)
    {
        if (text_to_send.Length <= 0)
            return;

        Instance.SendText.Add(text_to_send);
    }

    /// <summary>
    /// Puts the UI back in its connect state and discards pending commands, so nothing queued
    /// earlier reaches a new session.
    /// </summary>
    public void Disconnect()
    {
        ConnectPanel.SetActive(true);
        SettingPanel.SetActive(false);

        MouseZoomPad.SetActive(false);
        KeyZoomPad.SetActive(false);

        SendText.Clear();

        if (SocketUDP != null)
        {
            SocketUDP.Close();
            SocketUDP = null;
        }
    }

    /// <summary>
    /// Low 16 bits, little-endian: 0x1234 gives {0x34, 0x12}, and higher bits are dropped.
    /// </summary>
    public static Byte[] ShortToByte(int val)
    {
        Byte[] b = new Byte[2];
        b[1] = (byte)((val & 0x0000FF00) >> 8);
        b[0] = (byte)((val & 0x000000FF) >> 0);
        return b;
    }

    /// <summary>
    /// Decodes length bytes of buffer as UTF-8, starting after a 2-byte offset.
    /// </summary>
    public void ParsePacket(int length)
    {
        string str = System.Text.Encoding.UTF8.GetString(buffer, 2, length);
        string[] Parse = str.Split('\t');

        if (Parse[0].Equals("CONNECTED"))
        {
            ConnectPanel.SetActive(false);
        }
    }

    /// <summary>
    /// Saves the seconds left so the countdown resumes on the next launch.
    /// </summary>
    void OnApplicationQuit()
    {
        StopCoroutine(PacketUDP());
        Disconnect();
        PlayerPrefs.SetFloat("REMAINING", Mathf.Max(0, RemainTime - Time.time));
    }

    public void QuitGame()
    {
        Application.Quit();
    }

    public void OpenHome()
    {
        Application.OpenURL("https://remote-home.example/remotepc");
    }
}
