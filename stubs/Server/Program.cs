// Stand-in for the PC's server program: it listens on 127.0.0.1 only (port 31987, or the first
// argument), prints each datagram with its sender and what the PC would do for it, answers CONNECT
// with its version (100, or the second argument) and DISCONNECT with DISCONNECT. It moves no real
// key or mouse, and stops at end of input or Ctrl+C.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

int port = args.Length > 0 ? int.Parse(args[0]) : 31987;
string version = args.Length > 1 ? args[1] : "100";
Dictionary<string, string> actions = new Dictionary<string, string>
{
    ["KD"] = "key down", ["KU"] = "key up", ["MST"] = "mouse touch start", ["MDN"] = "mouse move by",
    ["MUP"] = "mouse touch end", ["WHL"] = "wheel", ["LBD"] = "left button down", ["LBU"] = "left button up",
    ["RBD"] = "right button down", ["RBU"] = "right button up", ["CONNECT"] = "connect", ["DISCONNECT"] = "disconnect",
};
using UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
Console.WriteLine("listening on 127.0.0.1:" + port);
new Thread(() =>
{
    while (Console.ReadLine() != null)
    {
    }
    Environment.Exit(0);
}) { IsBackground = true }.Start();

while (true)
{
    IPEndPoint sender = null;
    string message = Encoding.ASCII.GetString(udp.Receive(ref sender));
    string[] fields = message.Split('\t');
    string action = actions.TryGetValue(fields[0], out string name) ? name : "unknown";
    Console.WriteLine(sender + " " + message.Replace('\t', ' ') + "  -> " + action + " " + string.Join(" ", fields[1..]));
    string reply = fields[0] == "CONNECT" ? "CONNECTED\t" + version : fields[0] == "DISCONNECT" ? "DISCONNECT" : null;
    if (reply != null)
    {
        udp.Send(Encoding.ASCII.GetBytes(reply), sender);
    }
}
