/*
 * Extension helpers for WPF and strings: rendering a FrameworkElement to PNG as a stream, a file
 * or a clipboard image (the latter two built on the stream version), sampling a color from a
 * LinearGradientBrush, forwarding ObservableCollection edits through
 * WPFHelperMethods.PerformMethodWithDispatcher, and string-to-stream and format shorthands. Only
 * the PNG path touches shared state: it changes the element's LayoutTransform and layout, then
 * restores them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.IO;
using System.Net.Sockets;

using System.Runtime;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using CALBETOR.Utilities.Language;
using CALBETOR.Utilities.Windows;

namespace CALBETOR.Utilities.Extensions {
    /// <summary>
    /// Miscellaneous extensions
    /// </summary>
    public static class MiscExtensions {

      /// <summary>
      /// A null element throws ArgumentNullException; the caller owns the returned stream, which is
      /// rewound to 0.
      /// </summary>
      public static Stream ToPng(this FrameworkElement element) {
        if (element == null) {
          throw new ArgumentNullException();
        }

        MemoryStream retVal = new MemoryStream();

        // Swapping in an identity scale renders the element at its untransformed size; the saved
        // transform is restored and layout rerun afterwards.
        Transform transform = element.LayoutTransform;
        element.LayoutTransform = new ScaleTransform(1,1);

        // Measuring with unbounded space and arranging at the origin sets ActualWidth and
        // ActualHeight before the bitmap is sized.
        element.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
        element.Arrange(new Rect(new Point(0, 0), element.DesiredSize));

        // Margins are added and the int cast truncates: a width of 100.7 with 5 on each side gives
        // 110 pixels, one per unit at 96 dpi.
        double actualHeight = element.ActualHeight + element.Margin.Top + element.Margin.Bottom;
        double actualWidth  = element.ActualWidth  + element.Margin.Left + element.Margin.Right;

        RenderTargetBitmap bmp = new RenderTargetBitmap((int)actualWidth, (int)actualHeight, 96, 96, PixelFormats.Default);

        bmp.Render(element);

        BitmapEncoder encoder = new PngBitmapEncoder();

        encoder.Frames.Add(BitmapFrame.Create(bmp));
        encoder.Save(retVal);

        element.LayoutTransform = transform;
        element.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
        element.Arrange(new Rect(new Point(0, 0), element.DesiredSize));

        retVal.Seek(0, SeekOrigin.Begin);

        return retVal;
      }

      /// <summary>
      /// FileMode.Create overwrites an existing file; both streams are disposed after the copy.
      /// </summary>
      public static void ToPng(this FrameworkElement element, string  filename) {
        using (Stream pngImage = ToPng(element))
        using (Stream fileStream = new FileStream(filename, FileMode.Create)) {
          pngImage.CopyTo(fileStream);
        }
      }

      public static void ToClipboardAsImage(this FrameworkElement element) {
        BitmapImage pngImage = new BitmapImage();
        pngImage.BeginInit();
        pngImage.StreamSource = element.ToPng();
        pngImage.EndInit();
        
        System.Windows.Clipboard.SetImage(pngImage);
      }

      /// <summary>
      /// Blends linearly between the two stops around location, in ScRGB floats or 0-255 bytes
      /// depending on ColorInterpolationMode; with no stops at all, Max throws.
      /// </summary>
      public static Color GetColor(this LinearGradientBrush gradient, double location) {

        // Clamping to the outermost offsets means both filters below find a stop: 0.9 against
        // stops at 0.2 and 0.6 becomes 0.6.
        double globalMaxOffset = gradient.GradientStops.Max(n => n.Offset);
        if (location > globalMaxOffset) {
          location = globalMaxOffset;
        }

        double globalMinOffset = gradient.GradientStops.Min(n => n.Offset);
        if (location < globalMinOffset) {
          location = globalMinOffset;
        }

        // gs1 is the highest stop at or below location and gs2 the lowest at or above; an exact
        // hit yields the same stop twice and a blend amount of 0.
        GradientStop gs1 = gradient.GradientStops.Where(n => n.Offset <= location).OrderBy(n => n.Offset).Last();
        GradientStop gs2 = gradient.GradientStops.Where(n => n.Offset >= location).OrderBy(n => n.Offset).First();
        
        //Rules when there may not be a gradient to interpolate between.
        float amountAtoB = 0.0f;
        if (gs1.Offset != gs2.Offset) {
            // Stops at 0.2 and 0.6 with location 0.3 give 0.25; in byte mode a red channel going
            // from 255 to 0 becomes 191.25, truncated to 191.
            amountAtoB = (float)((location - gs1.Offset) / (gs2.Offset - gs1.Offset));
        }
        
        Color c;
        if (gradient.ColorInterpolationMode == ColorInterpolationMode.ScRgbLinearInterpolation) {
          float a  = (gs2.Color.ScA - gs1.Color.ScA) * (amountAtoB) + gs1.Color.ScA; 
          float r  = (gs2.Color.ScR - gs1.Color.ScR) * (amountAtoB) + gs1.Color.ScR;
          float g  = (gs2.Color.ScG - gs1.Color.ScG) * (amountAtoB) + gs1.Color.ScG;
          float b  = (gs2.Color.ScB - gs1.Color.ScB) * (amountAtoB) + gs1.Color.ScB;
          c = Color.FromScRgb(a,r,g,b);
        } else {
          byte a = (byte)((gs2.Color.A - gs1.Color.A) * (amountAtoB) + gs1.Color.A); 
          byte r = (byte)((gs2.Color.R - gs1.Color.R) * (amountAtoB) + gs1.Color.R);
          byte g = (byte)((gs2.Color.G - gs1.Color.G) * (amountAtoB) + gs1.Color.G);
          byte b = (byte)((gs2.Color.B - gs1.Color.B) * (amountAtoB) + gs1.Color.B);
          c = Color.FromArgb(a,r,g,b);
        }
        
        return c;
      }

    /// <summary>
    /// Each of these passes the collection's own method and arguments to
    /// WPFHelperMethods.PerformMethodWithDispatcher instead of calling it directly.
    /// </summary>
    public static void WPFAdd<T>(this ObservableCollection<T> collection, T item) { WPFHelperMethods.PerformMethodWithDispatcher(collection.Add, item); }
    public static void WPFClear<T>(this ObservableCollection<T> collection) { WPFHelperMethods.PerformMethodWithDispatcher(collection.Clear); }
    public static void WPFInsert<T>(this ObservableCollection<T> collection, int index, T item) { WPFHelperMethods.PerformMethodWithDispatcher(collection.Insert, index, item); }
    public static void WPFMove<T>(this ObservableCollection<T> collection, int oldIndex, int newIndex) { WPFHelperMethods.PerformMethodWithDispatcher(collection.Move, oldIndex, newIndex); }
    public static void WPFRemove<T>(this ObservableCollection<T> collection, T item) { WPFHelperMethods.PerformMethodWithDispatcher(collection.Remove, item); }
    public static void WPFRemoveAt<T>(this ObservableCollection<T> collection, int index) { WPFHelperMethods.PerformMethodWithDispatcher(collection.RemoveAt, index); }


    /// <summary>
    /// The text is written with StreamWriter's default UTF-8 encoding, then the stream is rewound
    /// so reading starts at the first byte.
    /// </summary>
    public static Stream ToStream(this string str) {
      MemoryStream retVal = new MemoryStream();
      StreamWriter writer = new StreamWriter(retVal);

      writer.Write(str);
      writer.Flush();

      retVal.Position = 0;

      return retVal;
    }

    /// <summary>
    /// Shorthand for string.Format: "{0}-{1}".Format(3, 4) yields "3-4".
    /// </summary>
    public static string Format(this string format, params object[] args) {
      return string.Format(format, args);
    }
  }
}
