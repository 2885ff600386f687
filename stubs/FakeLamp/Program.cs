// Starts the fake lamp: prints the port name to give IxroVex, then each change it is sent.
using var lamp = new FakeLamp.FakeLamp(Console.Out);
Console.WriteLine(lamp.PortName);
Thread.Sleep(Timeout.Infinite);
