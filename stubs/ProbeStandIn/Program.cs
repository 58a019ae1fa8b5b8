// Serves the MainProbe stand-in (StandInProbe) on a serial port:
//   dotnet run --project stubs/ProbeStandIn -- PORT [BAUD] [PARITY]
// A frame is taken as complete when the line has been quiet for 20 ms.
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;
using ProbeStandIn;

if (args.Length < 1)
{
    Console.WriteLine("usage: ProbeStandIn PORT [BAUD] [PARITY]");
    return 1;
}

SerialPort port = new SerialPort(args[0],
    args.Length > 1 ? int.Parse(args[1]) : 19200,
    args.Length > 2 ? Enum.Parse<Parity>(args[2], true) : Parity.Even,
    8, StopBits.One);
port.Open();
StandInProbe probe = new StandInProbe();
Console.WriteLine($"MainProbe stand-in at address {StandInProbe.ADDRESS} on {port.PortName}");

List<byte> frame = new List<byte>();
while (true)
{
    Thread.Sleep(20);
    if (port.BytesToRead > 0)
    {
        byte[] buffer = new byte[port.BytesToRead];
        frame.AddRange(buffer[..port.Read(buffer, 0, buffer.Length)]);
        continue;
    }
    if (frame.Count == 0)
    {
        continue;
    }

    byte[] reply = probe.Answer(frame.ToArray(), frame.Count);
    Console.WriteLine("Rx: " + BitConverter.ToString(frame.ToArray()));
    Console.WriteLine(reply == null ? "no answer" : "Tx: " + BitConverter.ToString(reply));
    if (reply != null)
    {
        port.Write(reply, 0, reply.Length);
    }
    frame.Clear();
}
