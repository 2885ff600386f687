using System;
using System.IO.Ports;

namespace IxroVex.Util;

/// <summary>
/// The lamp's serial protocol: 115200 8N1, one ASCII command a line, one answer line back.
/// "STATE &lt;key&gt;" and "BRIGHTNESS &lt;0-255&gt;" answer "OK", "BRIGHTNESS?" answers
/// "BRIGHTNESS &lt;n&gt;", anything else "ERR". Each call opens the port, sends, reads and closes it.
/// </summary>
public class WS2812Util
{
    /// <summary>Never throws: null when the port can't be opened or no valid answer comes.</summary>
    public byte? GetBrightness(string port)
    {
        try
        {
            string answer = Send(port, "BRIGHTNESS?");
            return answer.StartsWith("BRIGHTNESS ", StringComparison.Ordinal) && byte.TryParse(answer[11..], out byte value)
                ? value
                : null;
        }
        catch (Exception)
        {
            return null;
        }
    }

    public void SetBrightness(string port, byte value) => Command(port, $"BRIGHTNESS {value}");
    public void Start(string port) => Command(port, "STATE start");
    public void Run(string port) => Command(port, "STATE run");
    public void Wait(string port) => Command(port, "STATE wait");
    public void Error(string port) => Command(port, "STATE error");
    public void Free(string port) => Command(port, "STATE free");
    public void End(string port) => Command(port, "STATE end");

    private static void Command(string port, string command)
    {
        string answer = Send(port, command);
        if (answer != "OK")
            throw new InvalidOperationException($"{command} 应答 {answer}");
    }

    private static string Send(string port, string command)
    {
        using var serial = new SerialPort(port, 115200, Parity.None, 8, StopBits.One)
        {
            NewLine = "\n",
            ReadTimeout = 1000,
            WriteTimeout = 1000
        };
        serial.Open();
        serial.WriteLine(command);
        return serial.ReadLine().Trim();
    }
}
