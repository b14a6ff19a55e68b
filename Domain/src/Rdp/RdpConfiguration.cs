/*
 * Holds a set of connection settings as mutable properties and gives them value semantics instead
 * of reference identity. The copy constructor duplicates every property, and the factory returns a
 * preset starting point. Equals compares every property, with SharedDrives compared
 * case-insensitively. GetHashCode builds a string from the same properties, with SharedDrives
 * uppercased, so configurations that Equals treats as equal hash alike. The == and != operators
 * route through the same Equals path, so operator comparisons agree with Equals and accept null
 * operands.
 */
using System;
using System.Text;

namespace Domain.Rdp;

public class RdpConfiguration
{
    public ScreenMode ScreenMode { get; set; }
    /// <summary>
    /// Left at 0 by the default preset; Dimension is set there instead.
    /// </summary>
    public int DesktopHeight { get; set; }
    public int DesktopWidth { get; set; }
    public Dimension Dimension { get; set; }
    public Quality Quality { get; set; }
    public bool IsBitmapCaching { get; set; }
    public bool IsAutoReconnectionEnabled { get; set; }
    public KeyboardHook KeyboardHook { get; set; }
    public bool IsDynamicResolution { get; set; }
    public bool IsHighQualityFonts { get; set; }
    public bool DisableWallpaper { get; set; }
    public bool DisableMenuAnimation { get; set; }
    public bool DisableThemes { get; set; }
    public bool DisableFullWindowDrag { get; set; }
    public bool IsConnectionBarVisible { get; set; }
    public bool IsConnectionBarPinned { get; set; }
    public bool IsDesktopComposition { get; set; }
    public bool IsWindowContentScaled { get; set; }
    public bool DisableCursorSettings { get; set; }
    public bool IsDirectXRendering { get; set; }
    public bool IsZeroTrustEnabled { get; set; }
    public bool IsSharedPrinters { get; set; }
    public bool IsSharedPosDevices { get; set; }
    public bool IsSharedComPorts { get; set; }
    public bool IsSharedSmartCards { get; set; }
    public bool IsSharedCameras { get; set; }
    public bool IsSharedDevices { get; set; }
    /// <summary>
    /// Nullable, and compared without regard to case by Equals and GetHashCode, so "c:" and "C:"
    /// count as the same value.
    /// </summary>
    public string? SharedDrives { get; set; }
    public bool IsSharedClipboard { get; set; }
    public bool IsAudioCaptured { get; set; }
    public SharedAudio SharedAudio { get; set; }
    public bool IsRedirectedVideoEncoded { get; set; }
    public RedirectedVideoCompression RedirectedVideoCompression { get; set; }
    public bool IsVideoPlaybackMode { get; set; }

    public RdpConfiguration()
    {
    }

    /// <summary>
    /// Copies all properties one by one; the string in SharedDrives is shared by reference, which
    /// is harmless because strings are immutable. A null argument throws NullReferenceException on
    /// the first read.
    /// </summary>
    public RdpConfiguration(RdpConfiguration parameterConfiguration)
    {
        this.ScreenMode = parameterConfiguration.ScreenMode;
        this.DesktopHeight = parameterConfiguration.DesktopHeight;
        this.DesktopWidth = parameterConfiguration.DesktopWidth;
        this.Dimension = parameterConfiguration.Dimension;
        this.Quality = parameterConfiguration.Quality;
        this.IsBitmapCaching = parameterConfiguration.IsBitmapCaching;
        this.IsAutoReconnectionEnabled = parameterConfiguration.IsAutoReconnectionEnabled;
        this.KeyboardHook = parameterConfiguration.KeyboardHook;
        this.IsDynamicResolution = parameterConfiguration.IsDynamicResolution;
        this.IsHighQualityFonts = parameterConfiguration.IsHighQualityFonts;
        this.DisableWallpaper = parameterConfiguration.DisableWallpaper;
        this.DisableMenuAnimation = parameterConfiguration.DisableMenuAnimation;
        this.DisableThemes = parameterConfiguration.DisableThemes;
        this.DisableFullWindowDrag = parameterConfiguration.DisableFullWindowDrag;
        this.IsConnectionBarVisible = parameterConfiguration.IsConnectionBarVisible;
        this.IsConnectionBarPinned  = parameterConfiguration.IsConnectionBarPinned;
        this.IsDesktopComposition = parameterConfiguration.IsDesktopComposition;
        this.IsWindowContentScaled = parameterConfiguration.IsWindowContentScaled;
        this.DisableCursorSettings = parameterConfiguration.DisableCursorSettings;
        this.IsDirectXRendering = parameterConfiguration.IsDirectXRendering;
        this.IsZeroTrustEnabled = parameterConfiguration.IsZeroTrustEnabled;
        this.IsSharedPrinters = parameterConfiguration.IsSharedPrinters;
        this.IsSharedPosDevices = parameterConfiguration.IsSharedPosDevices;
        this.IsSharedComPorts = parameterConfiguration.IsSharedComPorts;
        this.IsSharedSmartCards = parameterConfiguration.IsSharedSmartCards;
        this.IsSharedCameras = parameterConfiguration.IsSharedCameras;
        this.IsSharedDevices = parameterConfiguration.IsSharedDevices;
        this.SharedDrives = parameterConfiguration.SharedDrives;
        this.IsSharedClipboard = parameterConfiguration.IsSharedClipboard;
        this.IsAudioCaptured = parameterConfiguration.IsAudioCaptured;
        this.SharedAudio = parameterConfiguration.SharedAudio;
        this.IsRedirectedVideoEncoded = parameterConfiguration.IsRedirectedVideoEncoded;
        this.RedirectedVideoCompression = parameterConfiguration.RedirectedVideoCompression;
        this.IsVideoPlaybackMode = parameterConfiguration.IsVideoPlaybackMode;
    }

    /// <summary>
    /// Every property not named here keeps its type default: DesktopHeight and DesktopWidth stay 0,
    /// and the unlisted bools stay false. SharedDrives is set to an empty string rather than left
    /// null.
    /// </summary>
    public static RdpConfiguration PrepareDefaultConfiguration()
    {
        return new RdpConfiguration()
        {
            ScreenMode = ScreenMode.FullScreen,
            Dimension = Dimension.x1024x768,
            Quality = Quality.Medium,
            IsBitmapCaching = true,
            IsAutoReconnectionEnabled = true,
            KeyboardHook = KeyboardHook.InFullScreenModeOnly,
            DisableWallpaper = true,
            DisableMenuAnimation = true,
            DisableThemes = true,
            DisableFullWindowDrag = true,
            IsConnectionBarVisible = true,
            DisableCursorSettings = true,
            IsZeroTrustEnabled = true,
            SharedDrives = string.Empty,
            SharedAudio = SharedAudio.PlayOnLocalComputer,
            RedirectedVideoCompression = RedirectedVideoCompression.High
        };
    }

    /// <summary>
    /// Appends each property's text in alphabetical order of property name and hashes the joined
    /// string. The values are joined with no separators, so distinct configurations can collide.
    /// For example, height 12 with width 3 and height 1 with width 23 both start "123". Hash
    /// collisions are allowed, and Equals still tells such configurations apart. The properties are
    /// mutable, so changing one after storing the object in a hash-based collection changes its
    /// hash.
    /// </summary>
    public override int GetHashCode()
    {
        var hashData = new StringBuilder();
        hashData.Append(this.DesktopHeight);
        hashData.Append(this.DesktopWidth);
        hashData.Append(this.Dimension);
        hashData.Append(this.DisableCursorSettings);
        hashData.Append(this.DisableFullWindowDrag);
        hashData.Append(this.DisableMenuAnimation);
        hashData.Append(this.DisableThemes);
        hashData.Append(this.DisableWallpaper);
        hashData.Append(this.IsAudioCaptured);
        hashData.Append(this.IsAutoReconnectionEnabled);
        hashData.Append(this.IsBitmapCaching);
        hashData.Append(this.IsConnectionBarPinned);
        hashData.Append(this.IsConnectionBarVisible);
        hashData.Append(this.IsDesktopComposition);
        hashData.Append(this.IsDirectXRendering);
        hashData.Append(this.IsDynamicResolution);
        hashData.Append(this.IsHighQualityFonts);
        hashData.Append(this.IsRedirectedVideoEncoded);
        hashData.Append(this.IsSharedCameras);
        hashData.Append(this.IsSharedClipboard);
        hashData.Append(this.IsSharedComPorts);
        hashData.Append(this.IsSharedDevices);
        hashData.Append(this.IsSharedPosDevices);
        hashData.Append(this.IsSharedPrinters);
        hashData.Append(this.IsSharedSmartCards);
        hashData.Append(this.IsVideoPlaybackMode);
        hashData.Append(this.IsWindowContentScaled);
        hashData.Append(this.IsZeroTrustEnabled);
        hashData.Append(this.KeyboardHook);
        hashData.Append(this.Quality);
        hashData.Append(this.RedirectedVideoCompression);
        hashData.Append(this.ScreenMode);
        hashData.Append(this.SharedAudio);
        // Uppercasing mirrors the case-insensitive comparison in Equals. A null value appends
        // nothing, so null and an empty string hash alike even though Equals treats them as
        // different.
        hashData.Append(this.SharedDrives?.ToUpperInvariant());
        
        // string.GetHashCode is randomized per process on modern .NET, so this value differs
        // between runs.
        return hashData.ToString().GetHashCode();
    }

    /// <summary>
    /// Does no null check on other. It is reached only through the public override after null and
    /// type checks.
    /// </summary>
    protected bool Equals(RdpConfiguration other)
    {
        return this.ScreenMode == other.ScreenMode
               && this.DesktopHeight == other.DesktopHeight
               && this.DesktopWidth == other.DesktopWidth
               && this.Dimension == other.Dimension
               && this.Quality == other.Quality
               && this.IsBitmapCaching == other.IsBitmapCaching
               && this.IsAutoReconnectionEnabled == other.IsAutoReconnectionEnabled
               && this.KeyboardHook == other.KeyboardHook
               && this.IsDynamicResolution == other.IsDynamicResolution
               && this.IsHighQualityFonts == other.IsHighQualityFonts
               && this.DisableWallpaper == other.DisableWallpaper
               && this.DisableMenuAnimation == other.DisableMenuAnimation
               && this.DisableThemes == other.DisableThemes
               && this.DisableFullWindowDrag == other.DisableFullWindowDrag
               && this.IsConnectionBarVisible == other.IsConnectionBarVisible
               && this.IsConnectionBarPinned == other.IsConnectionBarPinned
               && this.IsDesktopComposition == other.IsDesktopComposition
               && this.IsWindowContentScaled == other.IsWindowContentScaled
               && this.DisableCursorSettings == other.DisableCursorSettings
               && this.IsDirectXRendering == other.IsDirectXRendering
               && this.IsZeroTrustEnabled == other.IsZeroTrustEnabled
               && this.IsSharedPrinters == other.IsSharedPrinters
               && this.IsSharedPosDevices == other.IsSharedPosDevices
               && this.IsSharedComPorts == other.IsSharedComPorts
               && this.IsSharedSmartCards == other.IsSharedSmartCards
               && this.IsSharedCameras == other.IsSharedCameras
               && this.IsSharedDevices == other.IsSharedDevices
               && string.Equals(this.SharedDrives, other.SharedDrives, StringComparison.InvariantCultureIgnoreCase)
               && this.IsSharedClipboard == other.IsSharedClipboard
               && this.IsAudioCaptured == other.IsAudioCaptured
               && this.SharedAudio == other.SharedAudio
               && this.IsRedirectedVideoEncoded == other.IsRedirectedVideoEncoded
               && this.RedirectedVideoCompression == other.RedirectedVideoCompression
               && this.IsVideoPlaybackMode == other.IsVideoPlaybackMode;
    }
    
    /// <summary>
    /// Checks are ordered cheapest first: null, then the same instance, then the exact runtime
    /// type.
    /// </summary>
    public override bool Equals(object? obj)
    {
        if (obj is null)
        {
            return false;
        }

        if (ReferenceEquals(this, obj))
        {
            return true;
        }

        // Compares exact runtime types rather than using "is". As a result, a derived instance
        // never equals a base instance, which keeps equality symmetric.
        if (obj.GetType() != this.GetType())
        {
            return false;
        }

        // The cast cannot fail, because the types were just checked to be identical.
        return Equals((RdpConfiguration)obj);
    }
    
    public static bool operator ==(RdpConfiguration? left, RdpConfiguration? right)
    {
        // With two arguments this resolves to the static object.Equals. It returns true when both
        // sides are null and false when only one is, and otherwise calls the virtual override.
        // Writing left == right here would recurse into this operator.
        return Equals(left, right);
    }

    public static bool operator !=(RdpConfiguration? left, RdpConfiguration? right)
    {
        // Negates the same path, so != is always the opposite of ==.
        return !Equals(left, right);
    }
}
