/*
 * Converts System.Drawing images into WPF imaging types by saving them into memory streams.
 */
#region Using Directives

using System.IO;
using System.Windows.Media.Imaging;

#endregion //Using Directives

namespace CyreTro.Runner.Platform
{
  public static class ImageHelper
  {
    public static BitmapImage ToBitmapImage(this System.Drawing.Image aImage)
    {
      using (MemoryStream memory = new MemoryStream())
      {
        aImage.Save(memory, aImage.RawFormat);
        BitmapImage image = new BitmapImage();
        image.BeginInit();
        // The bytes are copied into a second stream that the using block does not dispose.
        image.StreamSource = new MemoryStream(memory.ToArray());
        image.EndInit();
        // Freezing lets the image be used from threads other than the one that created it.
        image.Freeze();
        return image;
      }
    }

    public static BitmapFrame ToBitmapFrame(this System.Drawing.Image aImage)
    {
      var stream = new MemoryStream();
      aImage.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
      // Save leaves the stream at its end, so it is rewound before BitmapFrame reads it.
      stream.Seek(0, SeekOrigin.Begin);
      return BitmapFrame.Create(stream);
    }
  }
}
