/*
 * Builds small banded PNGs in a per-instance temporary folder, runs the library's image
 * conversions on them and reads the results back with System.Drawing. It then runs the example
 * program as a child process and compares its standard output with the expected Windows calls.
 * Last, it points error reporting at a local HttpListener through environment variables and checks
 * that a report is posted only while NLM_CONNECTED is set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Web.Script.Serialization;
using Xunit;

namespace Win32Library.Tests {
  public class InnoWin32LibraryTests {
    /// <summary>
    /// xUnit creates a new instance per test, so each test writes into its own GUID-named folder.
    /// The trailing separator lets file names be appended by plain concatenation.
    /// </summary>
    private readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()) + Path.DirectorySeparatorChar;

    public InnoWin32LibraryTests() {
      Directory.CreateDirectory(dir);
    }

    /// <summary>
    /// Bands are 5 pixels tall, one per colour: two colours at width 40 give a 40x10 image with
    /// rows 0-4 in the first colour and rows 5-9 in the second.
    /// </summary>
    private void SavePng(string name, int width, params Color[] bands) {
      using (var bitmap = new Bitmap(width, bands.Length * 5)) {
        for (int y = 0; y < bitmap.Height; y++)
          for (int x = 0; x < width; x++) bitmap.SetPixel(x, y, bands[y / 5]);
        bitmap.Save(dir + name, ImageFormat.Png);
      }
    }

    [Fact]
    public void ConvertToIcoWritesEightPngSizes() {
      SavePng("app.png", 40, Color.Red, Color.Blue);
      InnoWin32Library.ConvertToIco(dir + "app.png", dir + "app.ico");

      byte[] ico = File.ReadAllBytes(dir + "app.ico");
      // ICO header fields are little-endian 16-bit values: reserved 0, type 1 for icon, and an
      // image count of 8.
      Assert.Equal(new byte[] { 0, 0, 1, 0, 8, 0 }, ico.Take(6));
      int[] sizes = { 16, 24, 32, 48, 64, 96, 128, 256 };
      for (int i = 0; i < sizes.Length; i++) {
        // Each 16-byte directory entry follows the 6-byte header. The width and height bytes store
        // 256 as 0, hence the modulo, and bytes 8 and 12 hold the PNG data length and offset.
        int entry = 6 + 16 * i;
        Assert.Equal(sizes[i] % 256, ico[entry]);
        Assert.Equal(sizes[i] % 256, ico[entry + 1]);
        int length = BitConverter.ToInt32(ico, entry + 8), offset = BitConverter.ToInt32(ico, entry + 12);
        using (var image = Image.FromStream(new MemoryStream(ico, offset, length))) {
          Assert.Equal(ImageFormat.Png, image.RawFormat);
          Assert.Equal(new Size(sizes[i], sizes[i]), image.Size);
        }
      }
    }

    [Fact]
    public void ConvertToBitmapFillsTransparentPixelsWithTheColor() {
      SavePng("logo.png", 2, Color.FromArgb(255, 10, 200, 30), Color.Transparent);
      InnoWin32Library.ConvertToBitmap(dir, "logo.png", 0x00FF8000);

      using (var bitmap = new Bitmap(dir + "logo.bmp")) {
        // 0x00FF8000 read as 0x00BBGGRR gives red 0x00, green 0x80, blue 0xFF, the colour expected
        // at row 7 in the transparent band. Row 2 lies in the opaque band and keeps its colour.
        Assert.Equal(Color.FromArgb(10, 200, 30).ToArgb(), bitmap.GetPixel(1, 2).ToArgb());
        Assert.Equal(Color.FromArgb(0x00, 0x80, 0xFF).ToArgb(), bitmap.GetPixel(1, 7).ToArgb());
      }
    }

    [Fact]
    public void ExtractButtonStatesSplitsTheSpriteIntoThreeBitmaps() {
      SavePng("button-dark.png", 4, Color.Red, Color.Lime, Color.Blue);
      // The sprite is 4x15 with three 5-pixel bands, and the last argument matches that band
      // height. The suffixed file is read, but the three outputs are named without the suffix.
      InnoWin32Library.ExtractButtonStates(dir, "button", "-dark", 5);

      var states = new[] { ("rest", Color.Red), ("hover", Color.Lime), ("pressed", Color.Blue) };
      foreach (var (state, color) in states) {
        using (var bitmap = new Bitmap(dir + "button-" + state + ".bmp")) {
          Assert.Equal(new Size(4, 5), bitmap.Size);
          Assert.Equal(color.ToArgb(), bitmap.GetPixel(0, 0).ToArgb());
          Assert.Equal(color.ToArgb(), bitmap.GetPixel(3, 4).ToArgb());
        }
      }
    }

    [Fact]
    public void MissingSourceWritesNothingAndReturns() {
      // None of these calls may throw, and none may leave a file behind.
      InnoWin32Library.ConvertToIco(dir + "missing.png", dir + "missing.ico");
      InnoWin32Library.ConvertToBitmap(dir, "missing.png", 0);
      InnoWin32Library.ExtractButtonStates(dir, "missing", "", 5);

      Assert.Empty(Directory.GetFiles(dir));
    }

    [Theory]
    [InlineData("SetWindowPos 4660 1 10 20 640 480 64", "SetWindowPos hWnd=0x1234 hWndInsertAfter=0x1 X=10 Y=20 cx=640 cy=480 uFlags=64\n")]
    [InlineData("RoundWindowCorners 7", "DwmSetWindowAttribute hwnd=0x7 dwAttribute=33 pvAttribute=2 cbAttribute=4\n")]
    [InlineData("RoundCorners 7", "DwmSetWindowAttribute hwnd=0x7 dwAttribute=33 pvAttribute=2 cbAttribute=4\n")]
    [InlineData("ApplyMicra 7 true", "DwmSetWindowAttribute hwnd=0x7 dwAttribute=20 pvAttribute=1 cbAttribute=4\nDwmSetWindowAttribute hwnd=0x7 dwAttribute=1029 pvAttribute=1 cbAttribute=4\n")]
    [InlineData("ApplyMicra 7 false", "DwmSetWindowAttribute hwnd=0x7 dwAttribute=20 pvAttribute=0 cbAttribute=4\nDwmSetWindowAttribute hwnd=0x7 dwAttribute=1029 pvAttribute=1 cbAttribute=4\n")]
    [InlineData("ModifyAcrylicState 7 ACCENT_ENABLE_ACRYLICBLURBEHIND", "SetWindowCompositionAttribute hwnd=0x7 Attrib=19 cbData=16 AccentState=4 AccentFlags=0 GradientColor=0xFFFFFF AnimationId=0\n")]
    public void WindowJobsReachWindows(string arguments, string windowsCalls) {
      // Example.exe is run by mono from the test output folder. Its output must match the expected
      // text exactly, newlines included.
      var start = new ProcessStartInfo("mono", "Example.exe " + arguments) {
        UseShellExecute = false,
        RedirectStandardOutput = true,
        WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
      };
      using (var example = Process.Start(start)) {
        Assert.Equal(windowsCalls, example.StandardOutput.ReadToEnd());
        example.WaitForExit();
      }
    }

    [Fact]
    public void ErrorIsPostedToKeenOnlyWhenOnline() {
      // Binding port 0 lets the system choose a free port. Stopping the listener releases that
      // port so the HttpListener can claim the same number.
      var freePort = new TcpListener(IPAddress.Loopback, 0);
      freePort.Start();
      string keenUrl = "http://127.0.0.1:" + ((IPEndPoint)freePort.LocalEndpoint).Port + "/";
      freePort.Stop();
      var keen = new HttpListener();
      keen.Prefixes.Add(keenUrl);
      keen.Start();
      Environment.SetEnvironmentVariable("KEEN_URL", keenUrl);
      Environment.SetEnvironmentVariable("NLM_CONNECTED", "1");
      try {
        // The context task starts before the failing call so the POST is captured. The quoted name
        // must survive JSON encoding: the body has to deserialize and its exception field has to
        // contain the name.
        var report = keen.GetContextAsync();
        InnoWin32Library.ConvertToIco(dir + "say \"hi\".png", dir + "hi.ico");
        Assert.True(report.Wait(10000));
        var request = report.Result.Request;
        Assert.Equal("POST", request.HttpMethod);
        Assert.Equal("/logs_win32library", request.Url.AbsolutePath);
        Assert.Equal("YOUR_KEEN_WRITE_KEY", request.Headers["Authorization"]);
        var body = new JavaScriptSerializer().Deserialize<Dictionary<string, string>>(new StreamReader(request.InputStream).ReadToEnd());
        Assert.Contains("say \"hi\".png", body["exception"]);
        report.Result.Response.Close();

        // With NLM_CONNECTED cleared, no request may arrive within 2 seconds.
        Environment.SetEnvironmentVariable("NLM_CONNECTED", null);
        report = keen.GetContextAsync();
        InnoWin32Library.ConvertToIco(dir + "offline.png", dir + "offline.ico");
        Assert.False(report.Wait(2000));
      } finally {
        Environment.SetEnvironmentVariable("NLM_CONNECTED", null);
        Environment.SetEnvironmentVariable("KEEN_URL", null);
        keen.Close();
      }
    }
  }
}
