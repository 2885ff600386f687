// Stand-in for the IxroVex lamp (a WS2812 LED board behind a USB serial port), which can't be had
// here. It opens a pseudo-terminal whose path serves as the port name and answers the lamp's line
// protocol from real state: "STATE <key>" and "BRIGHTNESS <0-255>" answer OK, "BRIGHTNESS?" answers
// "BRIGHTNESS <n>", anything else ERR.
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32.SafeHandles;

namespace FakeLamp;

public sealed class FakeLamp : IDisposable
{
    private static readonly string[] States = ["start", "run", "wait", "error", "free", "end"];

    private readonly SafeFileHandle _master;
    private readonly SafeFileHandle _slave;
    private readonly TextWriter _log;

    public string PortName { get; }
    public byte Brightness { get; private set; } = 255;
    public string State { get; private set; } = "end";

    [DllImport("libc", SetLastError = true)]
    private static extern int openpty(out int master, out int slave, byte[] name, IntPtr termios, IntPtr winsize);

    public FakeLamp(TextWriter log)
    {
        _log = log;
        byte[] name = new byte[256];
        if (openpty(out int master, out int slave, name, IntPtr.Zero, IntPtr.Zero) != 0)
            throw new IOException($"openpty failed: {Marshal.GetLastPInvokeError()}");
        // The slave end stays open here too, so the master does not read EIO between the
        // program's port openings.
        _master = new SafeFileHandle(master, true);
        _slave = new SafeFileHandle(slave, true);
        PortName = Encoding.ASCII.GetString(name, 0, Array.IndexOf(name, (byte)0));
        new Thread(Serve) { IsBackground = true }.Start();
    }

    private void Serve()
    {
        try
        {
            using var stream = new FileStream(_master, FileAccess.ReadWrite, 1);
            using var reader = new StreamReader(stream, Encoding.ASCII);
            while (reader.ReadLine() is string line)
            {
                byte[] answer = Encoding.ASCII.GetBytes(Answer(line.Trim()) + "\n");
                stream.Write(answer);
                stream.Flush();
            }
        }
        catch (IOException) { }
        catch (ObjectDisposedException) { }
    }

    private string Answer(string command)
    {
        if (command == "BRIGHTNESS?")
            return $"BRIGHTNESS {Brightness}";
        if (command.StartsWith("BRIGHTNESS ") && byte.TryParse(command[11..], out byte value))
        {
            Brightness = value;
            _log.WriteLine($"brightness {value}");
            return "OK";
        }
        if (command.StartsWith("STATE ") && States.Contains(command[6..]))
        {
            State = command[6..];
            _log.WriteLine($"state {State}");
            return "OK";
        }
        return "ERR";
    }

    public void Dispose()
    {
        _master.Dispose();
        _slave.Dispose();
    }
}
