// The console host: it does the part of Unity's player on the phone. It builds the scene, runs frames
// in real time and turns typed lines into touches; the README lists the lines.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

// Prefs go to a file named relative to the working directory, so each launch from the same folder
// reads the values that the last one saved.
PlayerPrefs.FilePath = "PlayerPrefs.txt";
GameObject main = Scene.Build().gameObject;
BlockingCollection<string> lines = new BlockingCollection<string>();
// Console.ReadLine blocks, so a background thread feeds typed lines into the queue and marks it
// complete at end of input. The frame loop never waits on the console.
new Thread(() =>
{
    string typed;
    while ((typed = Console.ReadLine()) != null)
    {
        lines.Add(typed);
    }
    lines.CompleteAdding();
}) { IsBackground = true }.Start();
Stopwatch clock = Stopwatch.StartNew();

while (!Engine.Quitting)
{
    // This waits at most 16 ms for a command, which paces idle frames at about 60 a second.
    if (lines.TryTake(out string line, 16))
    {
        try
        {
            // The line is split into at most three parts: command, object name, and the rest kept
            // whole. For example, "drag Pad 10 -20" gives "drag", "Pad", "10 -20". Any thrown
            // error, such as a bad number, prints its message and the loop goes on.
            Run(line.Trim().Split(' ', 3));
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
        }
    }
    else if (lines.IsCompleted)
    {
        // End of input quits. That sends OnApplicationQuit, and the loop stops after this frame.
        Application.Quit();
    }
    Frame();
}

void Frame()
{
    // The step is the gap between wall-clock time and Time.time, so the engine clock catches up to
    // real seconds since start even after a slow command.
    Engine.Step((float)clock.Elapsed.TotalSeconds - Time.time);
}

void Wait(double seconds)
{
    double end = clock.Elapsed.TotalSeconds + seconds;
    while (clock.Elapsed.TotalSeconds < end && !Engine.Quitting)
    {
        Thread.Sleep(16);
        Frame();
    }
}

void Run(string[] words)
{
    switch (words[0])
    {
        case "esc":
            // Escape is held for exactly one frame, so GetKey(Escape) is true only during that
            // frame's updates.
            Input.Held.Add(KeyCode.Escape);
            Frame();
            Input.Held.Remove(KeyCode.Escape);
            return;
        case "wait":
            Wait(double.Parse(words[1], CultureInfo.InvariantCulture));
            return;
        case "show":
            Show(main, 0);
            return;
    }
    // Find sees only active objects, so children of a hidden panel can't be targeted.
    GameObject target = words.Length > 1 ? GameObject.Find(words[1]) : null;
    if (!target)
    {
        Console.WriteLine("no active object named " + (words.Length > 1 ? words[1] : "(none)"));
        return;
    }
    switch (words[0])
    {
        case "tap":
            Touch.Tap(target);
            break;
        case "down":
            Touch.Down(target);
            break;
        case "up":
            Touch.Up(target);
            break;
        case "exit":
            Touch.Exit(target);
            break;
        case "drag":
            string[] by = words[2].Split(' ');
            // About 16 ms of frames run between the drag's moves.
            Touch.Drag(target, float.Parse(by[0], CultureInfo.InvariantCulture), float.Parse(by[1], CultureInfo.InvariantCulture), () => Wait(0.016));
            break;
        case "type":
            // The text is set directly and fires no events. With no third word, the field is
            // cleared.
            target.GetComponent<InputField>().text = words.Length > 2 ? words[2] : "";
            break;
        default:
            Console.WriteLine("unknown command " + words[0]);
            break;
    }
}

void Show(GameObject go, int depth)
{
    // An inactive object is left out together with its whole subtree.
    if (!go.activeSelf)
    {
        return;
    }
    RectTransform t = go.transform;
    string shown = new string(' ', depth * 2) + go.name;
    string text = go.GetComponent<Text>()?.text ?? go.GetComponent<InputField>()?.text;
    if (text != null)
    {
        shown += " \"" + text.Replace("\n", "\\n") + "\"";
    }
    // Only values that differ from the defaults are printed, such as " scale (0, 0, 0)" for a
    // shrunk panel.
    if (t.localPosition != default)
    {
        shown += " position " + t.localPosition;
    }
    if (t.localScale != new Vector3(1, 1, 1))
    {
        shown += " scale " + t.localScale;
    }
    if (t.rotation.eulerAngles != default)
    {
        shown += " rotation " + t.rotation.eulerAngles;
    }
    Image image = go.GetComponent<Image>();
    if (image && image.color.a != 1)
    {
        shown += " alpha " + image.color.a.ToString(CultureInfo.InvariantCulture);
    }
    Console.WriteLine(shown);
    for (int i = 0; i < t.childCount; i++)
    {
        Show(t.GetChild(i).gameObject, depth + 1);
    }
}
