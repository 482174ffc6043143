/*
 * Exposes static helpers, callable with wide-string paths, that move and round native windows,
 * turn an image into a multi-size ICO file or a flattened BMP, and slice a vertical button sprite
 * into three state bitmaps. Each public helper catches its own exceptions and passes them to
 * SendExceptionsToKeen. That method posts the message and stack trace as JSON to a remote event
 * endpoint, but only when InternetConnectionChecker reports a connection. EscapeJson makes that
 * text fit inside a JSON string, and one shared HttpClient sends every report.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text;
using static Win32Library.Win32;

namespace Win32Library {
  public class InnoWin32Library {
    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    private static extern int MessageBox(IntPtr hWnd, string text, string caption, int options);

    /// <summary>
    /// Thin wrapper over the Win32 call; an exception is reported instead of being rethrown.
    /// </summary>
    public static void SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint uFlags) {
      try {
        Win32.SetWindowPos(hWnd, hWndInsertAfter, x, y, cx, cy, uFlags);
      } catch (Exception exception) {
        SendExceptionsToKeen(exception);
      }
    }

    /// <summary>
    /// Scales the source image to each of the eight square sizes and encodes each as PNG in memory.
    /// It then writes an ICO container: a 6-byte header, one 16-byte directory entry per size, then
    /// the PNG data back to back.
    /// </summary>
    public static void ConvertToIco([MarshalAs(UnmanagedType.LPWStr)] string srcPath, [MarshalAs(UnmanagedType.LPWStr)] string outputPath) {
      int[] sizes = { 16, 24, 32, 48, 64, 96, 128, 256 };
      FileStream fs = null;
      FileStream targetfs = null;
      System.Drawing.Bitmap bitmap = null;
      BinaryWriter sw = null;

      try {
        fs = new FileStream(srcPath, FileMode.Open);
        targetfs = new FileStream(outputPath, FileMode.OpenOrCreate);

        bitmap = (System.Drawing.Bitmap)System.Drawing.Image.FromStream(fs);

        sw = new BinaryWriter(targetfs);
        var imageStreams = new List<MemoryStream>();

        foreach (var size in sizes) {
          var sizeBitmap = new System.Drawing.Bitmap(bitmap, size, size);
          var ms = new MemoryStream();
          sizeBitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
          imageStreams.Add(ms);
        }

        int offset = 0;
        sw.Write((byte)0);
        sw.Write((byte)0);
        sw.Write((short)1);
        sw.Write((short)sizes.Length);


        // Image data starts after the header and directory: 6 + 16 × 8 = 134. So the 16-pixel PNG
        // sits at offset 134, and each following image sits at the previous offset plus the
        // previous PNG length.
        offset += 6 + (16 * sizes.Length);
        for (int i = 0; i < sizes.Length; i++) {
          // Width and height are single bytes, so 256 wraps to 0 under the byte cast, which the
          // ICO format reads as 256.
          sw.Write((byte)sizes[i]);
          sw.Write((byte)sizes[i]);
          // Colour count, reserved and planes are zero, then 32 bits per pixel, the PNG length and
          // its offset.
          sw.Write((byte)0);
          sw.Write((byte)0);
          sw.Write((short)0);
          sw.Write((short)32);
          sw.Write((int)imageStreams[i].Length);
          sw.Write(offset);
          offset += (int)imageStreams[i].Length;
        }

        // The blobs must go out in directory order, because each entry's offset was computed as a
        // running sum in that order.
        for (int i = 0; i < sizes.Length; i++) {
          sw.Write(imageStreams[i].ToArray());
          imageStreams[i].Close();
        }

      } catch (Exception exception) {
        SendExceptionsToKeen(exception);
      } finally {
        sw?.Flush();
        sw?.Dispose();
        fs?.Dispose();
        targetfs?.Dispose();
        bitmap?.Dispose();
      }
    }

    /// <summary>
    /// Loads dir + name and fills a canvas of the same size and resolution with an opaque colour.
    /// It draws the image over that fill, so transparent pixels take the colour, and saves the
    /// result beside the source with .png replaced by .bmp.
    /// </summary>
    public static void ConvertToBitmap([MarshalAs(UnmanagedType.LPWStr)] string dir, [MarshalAs(UnmanagedType.LPWStr)] string name, int color) {
      System.Drawing.Bitmap bitmap = null;
      System.Drawing.Bitmap result = null;
      System.Drawing.Graphics graphics = null;
      try {
        bitmap = new System.Drawing.Bitmap(dir + name);
        result = new System.Drawing.Bitmap(bitmap.Size.Width, bitmap.Size.Height);
        result.SetResolution(bitmap.HorizontalResolution, bitmap.VerticalResolution);
        graphics = System.Drawing.Graphics.FromImage(result);
        // On a little-endian machine the lowest byte comes first. So 0x00336699 gives red 0x99,
        // green 0x66 and blue 0x33, and the top byte is ignored.
        byte[] bytes = BitConverter.GetBytes(color);
        graphics.Clear(System.Drawing.Color.FromArgb(bytes[0], bytes[1], bytes[2]));
        graphics.DrawImage(bitmap, 0, 0);
        result.Save(dir + name.Replace(".png", ".bmp"), System.Drawing.Imaging.ImageFormat.Bmp);
      } catch (Exception exception) {
        SendExceptionsToKeen(exception);
      } finally {
        bitmap?.Dispose();
        result?.Dispose();
        graphics?.Dispose();
      }
    }

    /// <summary>
    /// Reads dir + fileName + themeSubstring + .png and cuts three strips of the given height,
    /// stacked top to bottom as rest, hover and pressed. With height 30 the strips are rows 0–29,
    /// 30–59 and 60–89.
    /// </summary>
    public static void ExtractButtonStates([MarshalAs(UnmanagedType.LPWStr)] string dir, [MarshalAs(UnmanagedType.LPWStr)] string fileName, [MarshalAs(UnmanagedType.LPWStr)] string themeSubstring, int height) {
      try {
        var bitmap = new System.Drawing.Bitmap(dir + fileName + themeSubstring + ".png");
        ExtractButtonState(bitmap, height, 0, dir + fileName + "-rest.bmp");
        ExtractButtonState(bitmap, height, height, dir + fileName + "-hover.bmp");
        ExtractButtonState(bitmap, height, height * 2, dir + fileName + "-pressed.bmp");
      } catch (Exception exception) {
        SendExceptionsToKeen(exception);
      }
    }

    private static void ExtractButtonState(System.Drawing.Bitmap source, int height, int y, string filename) {
      System.Drawing.Bitmap result = null;
      System.Drawing.Graphics graphics = null;
      try {
        result = new System.Drawing.Bitmap(source.Size.Width, height);
        result.SetResolution(source.HorizontalResolution, source.VerticalResolution);
        graphics = System.Drawing.Graphics.FromImage(result);
        // Copies the strip that starts at row y in the source into a canvas with the full source
        // width and the given height.
        graphics.DrawImage(source, new System.Drawing.Rectangle(0, 0, result.Width, height), new System.Drawing.Rectangle(0, y, result.Width, height), System.Drawing.GraphicsUnit.Pixel);
        result.Save(filename, System.Drawing.Imaging.ImageFormat.Bmp);
      } catch (Exception exception) {
        SendExceptionsToKeen(exception);
      } finally {
        graphics?.Dispose();
        result?.Dispose();
      }
    }

    /// <summary>
    /// Asks DWM for rounded corners on the window, passing the preference by reference along with
    /// its size in bytes.
    /// </summary>
    public static void RoundWindowCorners(IntPtr hWnd) {
      try {
        int preference = (int)DWM_WINDOW_CORNER_PREFERENCE.DWMWCP_ROUND;
        Win32.DwmSetWindowAttribute(hWnd, DWMWINDOWATTRIBUTE.DWMWA_WINDOW_CORNER_PREFERENCE, ref preference, sizeof(int));
      } catch (Exception exception) {
        SendExceptionsToKeen(exception);
      }
    }

    private static readonly HttpClient s_httpClient = new HttpClient();
    /// <summary>
    /// Returns at once when offline. The base URL comes from the KEEN_URL environment variable when
    /// it is set, otherwise it is built from the project id. The collection name is appended
    /// directly, so an override must end with a slash. The write key goes in the Authorization
    /// header, and any send failure is discarded.
    /// </summary>
    public static async void SendExceptionsToKeen(Exception exception) {
      if (!InternetConnectionChecker.IsConnected) return;

      string keenLogsProjectId = "YOUR_KEEN_PROJECT_ID";
      string keenLogsWriteKey = "YOUR_KEEN_WRITE_KEY";
      string keenUrl = Environment.GetEnvironmentVariable("KEEN_URL") ?? $"https://api.keen.io/3.0/projects/{keenLogsProjectId}/events/";

      // Message and stack trace are joined with no separator and escaped, so the JSON string
      // literal stays valid.
      string requestJson = "{\"exception\":\"" + EscapeJson(exception.Message + exception.StackTrace) + "\"}";
      try {
        var request = new HttpRequestMessage(HttpMethod.Post, keenUrl + "logs_win32library");
        request.Headers.Add("Authorization", keenLogsWriteKey);
        request.Content = new StringContent(requestJson, Encoding.UTF8, "application/json");
        await s_httpClient.SendAsync(request);
      } catch (Exception) { } //We don't care about network errors
    }

    private static string EscapeJson(string value) {
      var builder = new StringBuilder(value.Length);
      foreach (char c in value) {
        switch (c) {
          case '"': builder.Append("\\\""); break;
          case '\\': builder.Append("\\\\"); break;
          default:
            if (c < 0x20) builder.Append("\\u").Append(((int)c).ToString("x4"));
            else builder.Append(c);
            break;
        }
      }
      return builder.ToString();
    }
  }
}
