using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Win32Library;
using Xunit;

namespace Win32Library.Tests {
  public class InnoWin32LibraryTests {
    private readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()) + Path.DirectorySeparatorChar;

    public InnoWin32LibraryTests() {
      Directory.CreateDirectory(dir);
    }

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
      Assert.Equal(new byte[] { 0, 0, 1, 0, 8, 0 }, ico.Take(6));
      int[] sizes = { 16, 24, 32, 48, 64, 96, 128, 256 };
      for (int i = 0; i < sizes.Length; i++) {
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
        Assert.Equal(Color.FromArgb(10, 200, 30).ToArgb(), bitmap.GetPixel(1, 2).ToArgb());
        Assert.Equal(Color.FromArgb(0x00, 0x80, 0xFF).ToArgb(), bitmap.GetPixel(1, 7).ToArgb());
      }
    }

    [Fact]
    public void ExtractButtonStatesSplitsTheSpriteIntoThreeBitmaps() {
      SavePng("button-dark.png", 4, Color.Red, Color.Lime, Color.Blue);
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
      InnoWin32Library.ConvertToIco(dir + "missing.png", dir + "missing.ico");
      InnoWin32Library.ConvertToBitmap(dir, "missing.png", 0);
      InnoWin32Library.ExtractButtonStates(dir, "missing", "", 5);

      Assert.Empty(Directory.GetFiles(dir));
    }
  }
}
