// Does the part of the Salesforce CTI adapter, the host that creates the bridge's Eventsink: it
// subscribes to the six events and prints each, connects, and then drives the bridge from the lines
// of its standard input: "dial <number>", "hangup <callid>", "quit".
using System;
using System.Threading;
using System.Windows.Forms;
using Cyteren4SFDCBridge;

static class Program
{
    [STAThread]
    static void Main()
    {
        Eventsink sink = new Eventsink();
        sink.IncomingCallEvent += (id, number, name) => Console.WriteLine("IncomingCallEvent " + id + " " + number + " " + name);
        sink.OutgoingCallEvent += (id, number, name) => Console.WriteLine("OutgoingCallEvent " + id + " " + number + " " + name);
        sink.CallConnectedEvent += id => Console.WriteLine("CallConnectedEvent " + id);
        sink.HangupCallEvent += id => Console.WriteLine("HangupCallEvent " + id);
        sink.DisconnectedEvent += () => Console.WriteLine("DisconnectedEvent");
        sink.LogEvent += (severity, text) => Console.WriteLine("LogEvent " + severity + " " + text);

        // The bridge's keep-alive is a Windows Forms timer: the bridge is created and called on
        // this thread, which runs the message loop.
        Control ui = new Control();
        ui.CreateControl();
        Console.WriteLine("Connect: " + sink.Connect());

        Thread input = new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                string[] words = line.Trim().Split(new[] { ' ' }, 2);
                ui.Invoke((MethodInvoker)(() => Run(sink, words[0], words.Length > 1 ? words[1] : "")));
            }
            ui.Invoke((MethodInvoker)(() => { Run(sink, "quit", ""); Application.ExitThread(); }));
        });
        input.IsBackground = true;
        input.Start();
        Application.Run();
    }

    static void Run(Eventsink sink, string command, string argument)
    {
        try
        {
            if (command == "dial")
                Console.WriteLine("PlaceCall: " + sink.PlaceCall(argument));
            else if (command == "hangup")
                Console.WriteLine("HangupCall: " + sink.HangupCall(argument));
            else if (command == "quit")
                Console.WriteLine("Disconnect: " + sink.Disconnect());
            else if (command.Length > 0)
                Console.WriteLine("commands: dial <number>, hangup <callid>, quit");
        }
        catch (Exception e)
        {
            Console.WriteLine(command + ": " + e.Message);
        }
    }
}
