/*
 * Renders a WPF element to a bitmap and writes it to a file the user picks, as png, jpg/jpeg, bmp
 * or tif/tiff. SaveImage normalises the extension and chooses the encoder first. It then asks the
 * dialog service for a path, and only then renders and encodes. Rendering draws the element
 * through a VisualBrush over a white rectangle into a 96 dpi bitmap. An unknown type throws
 * NotSupportedException before any dialog appears, while errors in rendering or writing are shown
 * through the dialog service instead of thrown.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace TACResources.Print
{
    public static class SaveImageHelper
    {
        #region Save

        // Asks for a file and writes the element, as it is shown, as an image of type ext (png, jpg/jpeg, bmp, tif/tiff).
        public static void SaveImage(FrameworkElement element, string ext)
        {
            // A null ext becomes empty and ".PNG" becomes "png", so the encoder switch and the
            // dialog's default extension both get the same bare, lower-case form.
            ext = (ext ?? string.Empty).TrimStart('.').ToLowerInvariant();
            // Chosen before the dialog, so an unsupported type throws without ever asking for a
            // file.
            BitmapEncoder encoder = CreateEncoder(ext);

            string file;
            // If the dialog is cancelled, the method returns without rendering or writing
            // anything.
            if (!DialogService.Instance.ShowSaveFileDialog("Save Image", "." + ext, out file, FolderType.PerfFiles))
            {
                return;
            }

            try
            {
                encoder.Frames.Add(BitmapFrame.Create(Render(element)));
                // FileMode.Create overwrites an existing file at the chosen path.
                using (FileStream stream = new FileStream(file, FileMode.Create, FileAccess.Write))
                {
                    encoder.Save(stream);
                }
            }
            catch (Exception ex)
            {
                DialogService.Instance.ShowException(ex, "Save Image Error", "Unable to save the image: " + ex.Message);
            }
        }

        // The element at 96 dpi and its actual size, on white where it has no background of its own.
        private static RenderTargetBitmap Render(FrameworkElement element)
        {
            // Sizes round up to whole pixels and are at least 1, so 120.3 x 0 gives a 121 x 1
            // bitmap; the bitmap always has at least one pixel each way.
            int width = Math.Max(1, (int)Math.Ceiling(element.ActualWidth));
            int height = Math.Max(1, (int)Math.Ceiling(element.ActualHeight));
            Rect bounds = new Rect(0, 0, width, height);

            // An absolute Viewbox equal to the bounds, with no stretch and top-left alignment,
            // maps the element one to one, so it keeps its own size and position.
            VisualBrush brush = new VisualBrush(element)
            {
                Stretch = Stretch.None,
                AlignmentX = AlignmentX.Left,
                AlignmentY = AlignmentY.Top,
                ViewboxUnits = BrushMappingMode.Absolute,
                Viewbox = bounds
            };

            DrawingVisual visual = new DrawingVisual();
            using (DrawingContext context = visual.RenderOpen())
            {
                // White is drawn first, so parts of the element without a background come out
                // white rather than transparent.
                context.DrawRectangle(Brushes.White, null, bounds);
                context.DrawRectangle(brush, null, bounds);
            }

            // At 96 dpi one pixel equals one device-independent unit, so the pixel size matches
            // ActualWidth and ActualHeight.
            RenderTargetBitmap bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(visual);
            return bitmap;
        }

        private static BitmapEncoder CreateEncoder(string ext)
        {
            switch (ext)
            {
                case "png":
                    return new PngBitmapEncoder();
                case "jpg":
                case "jpeg":
                    return new JpegBitmapEncoder();
                case "bmp":
                    return new BmpBitmapEncoder();
                case "tif":
                case "tiff":
                    return new TiffBitmapEncoder();
                default:
                    throw new NotSupportedException("Unsupported image type: " + ext);
            }
        }

        #endregion
    }
}
