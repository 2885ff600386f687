namespace IxroVex.Util;

/// <summary>A lamp found on a serial port; the main window knows only its port.</summary>
public class DeviceDetectResult
{
    public string PortName { get; set; } = "";
    public string? DeviceId { get; set; }
    public string? ProductType { get; set; }
    public string? ProtocolVersion { get; set; }
    public string? FirmwareVersion { get; set; }
}
