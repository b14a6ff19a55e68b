/*
 * Option values for RDP session settings; most of these enums define only one member.
 */
namespace Domain.Rdp;

public enum ScreenMode
{
    FullScreen,
    FullScreenAllMonitors
}

public enum Dimension
{
    x1024x768
}

public enum Quality
{
    Medium
}

public enum KeyboardHook
{
    InFullScreenModeOnly
}

public enum SharedAudio
{
    PlayOnLocalComputer
}

public enum RedirectedVideoCompression
{
    High
}
