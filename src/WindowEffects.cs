/*
 * Applies DWM and window-composition effects to a window handle: rounded corners, an accent state,
 * and dark mode with the Mica backdrop. Each method swallows any exception silently, unlike the
 * helpers that report errors remotely.
 */
using System;
using System.Runtime.InteropServices;
using static Win32Library.Win32;

namespace Win32Library {
  public class WindowEffects {
    private const int BlurGradient = 0xFFFFFF;

    public static void RoundCorners(IntPtr hwnd) {
      try {
        int preference = (int)DWM_WINDOW_CORNER_PREFERENCE.DWMWCP_ROUND;
        DwmSetWindowAttribute(hwnd, DWMWINDOWATTRIBUTE.DWMWA_WINDOW_CORNER_PREFERENCE, ref preference, sizeof(uint));
      } catch (Exception) { }
    }

    /// <summary>
    /// AccentPolicy is marshalled into an unmanaged buffer because the composition data carries
    /// only a pointer and a byte size. The buffer is released after SetWindowCompositionAttribute
    /// returns.
    /// </summary>
    public static void ModifyAcrylicState(IntPtr hwnd, AccentState state) {
      try {
        var accent = new AccentPolicy() {
          AccentState = state,
          GradientColor = BlurGradient
        };

        int accentStructSize = Marshal.SizeOf(accent);
        IntPtr accentPtr = Marshal.AllocHGlobal(accentStructSize);
        Marshal.StructureToPtr(accent, accentPtr, false);

        var winCompAttrData = new WindowCompositionAttributeData {
          Attribute = WindowCompositionAttribute.WCA_ACCENT_POLICY,
          SizeOfData = accentStructSize,
          Data = accentPtr
        };
        SetWindowCompositionAttribute(hwnd, ref winCompAttrData);
        Marshal.FreeHGlobal(accentPtr);
      } catch (Exception) { }
    }




    /// <summary>
    /// Sets the dark-mode attribute to 1 or 0 from darkTheme, then always sets the Mica attribute
    /// to 1.
    /// </summary>
    public static void ApplyMicra(IntPtr hwnd, bool darkTheme = false) {
      int trueValue = 0x01;
      int falseValue = 0x00;
      try {
        if (darkTheme) {
          DwmSetWindowAttribute(hwnd, DWMWINDOWATTRIBUTE.DWMWA_USE_IMMERSIVE_DARK_MODE, ref trueValue, Marshal.SizeOf(typeof(int)));
        } else {
          DwmSetWindowAttribute(hwnd, DWMWINDOWATTRIBUTE.DWMWA_USE_IMMERSIVE_DARK_MODE, ref falseValue, Marshal.SizeOf(typeof(int)));
        }
        DwmSetWindowAttribute(hwnd, DWMWINDOWATTRIBUTE.DWMWA_MICA_EFFECT, ref trueValue, Marshal.SizeOf(typeof(int)));
      } catch (Exception) { }
    }
  }
}
