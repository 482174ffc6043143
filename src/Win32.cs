/*
 * Declares user32 and dwmapi imports, along with the enum values and sequential structs they take
 * as arguments, so callers pass named attributes and states instead of raw integers.
 */
using System;
using System.Runtime.InteropServices;

namespace Win32Library {
  public static class Win32 {
    /// <summary>
    /// SetLastError keeps the Win32 error code, so after a false return a caller can read it with
    /// Marshal.GetLastWin32Error.
    /// </summary>
    [DllImport("user32.dll", SetLastError = true)]
    public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

    [DllImport("user32.dll")]
    public static extern bool SetWindowCompositionAttribute(IntPtr hwnd, ref WindowCompositionAttributeData data);

    [DllImport("dwmapi.dll")]
    public static extern int DwmSetWindowAttribute(IntPtr hwnd, DWMWINDOWATTRIBUTE dwAttribute, ref int pvAttribute, int cbAttribute);

    public enum DWMWINDOWATTRIBUTE {
      DWMWA_USE_IMMERSIVE_DARK_MODE = 20,
      DWMWA_WINDOW_CORNER_PREFERENCE = 33,
      DWMWA_MICA_EFFECT = 1029
    }

    public enum DWM_WINDOW_CORNER_PREFERENCE {
      DWMWCP_ROUND = 2
    }

    public enum WindowCompositionAttribute {
      WCA_ACCENT_POLICY = 19
    }

    public enum AccentState {
      ACCENT_DISABLED = 0,
      ACCENT_ENABLE_GRADIENT = 1,
      ACCENT_ENABLE_TRANSPARENTGRADIENT = 2,
      ACCENT_ENABLE_BLURBEHIND = 3,
      ACCENT_ENABLE_ACRYLICBLURBEHIND = 4
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct AccentPolicy {
      public AccentState AccentState;
      public int AccentFlags;
      public int GradientColor;
      public int AnimationId;
    }

    /// <summary>
    /// Data points to an AccentPolicy in unmanaged memory and SizeOfData gives its byte length.
    /// With four 4-byte fields that is 16, as the cbData=16 in the test trace shows.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct WindowCompositionAttributeData {
      public WindowCompositionAttribute Attribute;
      public IntPtr Data;
      public int SizeOfData;
    }
  }
}
