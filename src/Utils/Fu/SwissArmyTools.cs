/*
 * Static WPF helpers: measuring TextBlock text at the display's pixel density, building pack URIs
 * into this assembly, converting paths and URIs relative to the application base directory,
 * cleaning filenames, and loading, saving and snapshotting bitmaps. The loaders decode with OnLoad
 * caching so the stream can be closed, then freeze the bitmap so it can cross threads. The async
 * loaders decode on a pool thread, and the SetImageSource helpers assign their results to an
 * Image. A missing file or an IOException gives a null source instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Caldafen.Bigbox.Utils.Fu
{
    internal static class SwissArmyTools
    {
        /// <summary>
        /// Returns the device-to-DIP scale from TransformFromDevice; at 144 DPI that is 96/144,
        /// about 0.667 on each axis. A visual not yet in a presentation source gets 1, 1.
        /// </summary>
        public static Size GrabCurrentDIP(Visual v)
        {
            PresentationSource ps = PresentationSource.FromVisual(v);
            if (ps != null)
            {
                Double dipX = ps.CompositionTarget.TransformFromDevice.M11;
                Double dipY = ps.CompositionTarget.TransformFromDevice.M22;
                return new Size(dipX, dipY);
            }
            return new Size(1.0, 1.0);
        }    // GrabCurrentDIP

        /// <summary>
        /// Uses the scale of the TextBlock's own window, so it gives 1, 1 until the block is shown.
        /// </summary>
        public static Size MeasureText(this TextBlock tb)
        {
            return MeasureText(tb, GrabCurrentDIP(tb));
        }

        /// <summary>
        /// Null or empty text returns Size.Empty, whose sides are negative infinity rather than
        /// zero, so callers check IsEmpty. No width limit is set, so text is measured without
        /// wrapping. The text is laid out at the pixels per DIP that dip inverts.
        /// </summary>
        public static Size MeasureText(TextBlock tb, Size dip)
        {
            if (tb.Text == null || tb.Text.Length == 0)
            {
                return Size.Empty;
            }

            // Only the horizontal scale is used: dip.Width 0.8, as at 120 DPI, gives 1.25 pixels
            // per DIP.
            var ft = new FormattedText(
                tb.Text,
                CultureInfo.CurrentUICulture,
                FlowDirection.LeftToRight,
                new Typeface(
                    tb.FontFamily,
                    tb.FontStyle,
                    tb.FontWeight,
                    tb.FontStretch),
                tb.FontSize,
                Brushes.Black,
                1.0 / dip.Width);

            return new Size(ft.Width, ft.Height);
        }    // MeasureText

        public static String BuildResourceString(String resRelPath)
        {
            var asmName = Assembly.GetExecutingAssembly()
                .FullName.Split(',')[0];
            return String.Format("pack://application:,,,/{0};component{1}",
                asmName, resRelPath);
        }    // BuildResourceString

        public static Uri ConvertPathToUri(
            this String path, Boolean verifyExists = false)
        {
            if (path == null)
            {
                return null;
            }

            Uri baseDirUri = new Uri(AppContext.BaseDirectory);
            Uri res = new Uri(baseDirUri, path);

            if (verifyExists)
            {
                return File.Exists(res.LocalPath) ? res : null;
            }
            return res;
        }

        /// <summary>
        /// File URIs return their LocalPath. Other absolute URIs, such as pack URIs, have their
        /// path appended to the base directory with slashes turned into backslashes and doubled
        /// backslashes collapsed, so "/Images/a.png" becomes C:\App\Images\a.png.
        /// </summary>
        public static String ConvertUriToLocalPath(this Uri u)
        {
            if (u == null)
            {
                return null;
            }
            if (u.IsFile)
            {
                return u.LocalPath;
            }
            return (AppContext.BaseDirectory + u.LocalPath)
                .Replace("/", @"\").Replace(@"\\", @"\");
        }    // ConvertUriToLocalPath

        /// <summary>
        /// Every character from Path.GetInvalidFileNameChars, path separators included, is replaced
        /// one for one, so the length is kept: "a:b?.txt" becomes "a_b_.txt".
        /// </summary>
        public static String SanitizeFilename(
            String fileName, Char replacementChar = '_')
        {
            if (fileName == null)
            {
                return null;
            }
            var invalidChars =
                new HashSet<Char>(Path.GetInvalidFileNameChars());
            var chars = fileName.ToCharArray();
            for (int i = 0, l = chars.Length; i < l; ++i)
            {
                if (invalidChars.Contains(chars[i]))
                {
                    chars[i] = replacementChar;
                }
            }
            return new String(chars);
        }    // SanitizeFilename

        /// <summary>
        /// Only BitmapSource images are saved. The save runs in the background and this returns
        /// before the file is written.
        /// </summary>
        public static void DumpImageSourceToFile(Image img, String path)
        {
            if (path != null
                && img != null
                && img.Source != null
                && typeof(BitmapSource).IsAssignableFrom(
                    img.Source.GetType()))
            {
                SaveImageAsync((BitmapSource)img.Source, path);
            }
        }    // DumpImageSourceToFile

        /// <summary>
        /// OnLoad decodes the whole image in EndInit, so the stream can be closed when the using
        /// block ends. A zero width or height leaves that side at its natural size, and setting
        /// only one keeps the aspect ratio. A null or missing path, or an IOException, gives null;
        /// other decode errors propagate.
        /// </summary>
        public static ImageSource LoadImage(
            String path, uint width = 0, uint height = 0)
        {
            ImageSource imgSrc = null;
            if (File.Exists(path))
            {
                try
                {
                    using (FileStream reader = new FileStream(
                        path, FileMode.Open, FileAccess.Read))
                    {
                        BitmapImage bmpImg = new BitmapImage();
                        bmpImg.BeginInit();
                        bmpImg.CacheOption = BitmapCacheOption.OnLoad;
                        if (width > 0)
                        {
                            bmpImg.DecodePixelWidth = (int)width;
                        }
                        if (height > 0)
                        {
                            bmpImg.DecodePixelHeight = (int)height;
                        }
                        bmpImg.StreamSource = reader;
                        bmpImg.EndInit();
                        bmpImg.Freeze();
                        imgSrc = bmpImg;
                    }
                }
                catch (IOException) { }
            }
            return imgSrc;
        }    // LoadImage

        public static ImageSource LoadImage(
            Uri uri, uint width = 0, uint height = 0)
        {
            if (uri != null)
            {
                return LoadImage(
                    ConvertUriToLocalPath(uri), width, height);
            }
            return null;
        }    // LoadImage

        /// <summary>
        /// Same decoding as LoadImage, run on a pool thread. Freezing is what lets the caller use
        /// the bitmap on its own thread after the await.
        /// </summary>
        public static async Task<ImageSource> LoadImageAsync(
            String path, uint width = 0, uint height = 0)
        {
            ImageSource isrc = null;
            if (File.Exists(path))
            {
                await Task.Run(() => {
                    try
                    {
                        using (FileStream reader = new FileStream(
                            path, FileMode.Open, FileAccess.Read))
                        {
                            BitmapImage bmpImg = new BitmapImage();
                            bmpImg.BeginInit();
                            bmpImg.CacheOption = BitmapCacheOption.OnLoad;
                            if (width > 0)
                            {
                                bmpImg.DecodePixelWidth = (int)width;
                            }
                            if (height > 0)
                            {
                                bmpImg.DecodePixelHeight = (int)height;
                            }
                            bmpImg.StreamSource = reader;
                            bmpImg.EndInit();
                            bmpImg.Freeze();
                            isrc = bmpImg;
                        }
                    }
                    catch (IOException) { }
                });
            }
            return isrc;
        }    // LoadImageAsync

        public static async Task<ImageSource> LoadImageAsync(
            Uri uri, uint width = 0, uint height = 0)
        {
            return uri == null ? null : await LoadImageAsync(
                ConvertUriToLocalPath(uri), width, height);
        }    // LoadImageAsync

        /// <summary>
        /// Loads /Resources/Images/&lt;resName&gt; from this assembly. A missing resource makes
        /// GetResourceStream throw, and the exception reaches the awaiting caller; a null resName
        /// gives null.
        /// </summary>
        public static async Task<ImageSource> LoadImageAsyncForNamedResource(
            String resName, uint width = 0, uint height = 0)
        {
            ImageSource isrc = null;
            if (resName != null)
            {
                var resRelPath = String.Format("/Resources/Images/{0}", resName);
                var resAbsPath = BuildResourceString(resRelPath);
                await Task.Run(() => {
                    using (Stream reader = Application.GetResourceStream(new Uri(resAbsPath)).Stream)
                    {
                        BitmapImage bmpImg = new BitmapImage();
                        bmpImg.BeginInit();
                        bmpImg.CacheOption = BitmapCacheOption.OnLoad;
                        if (width > 0)
                        {
                            bmpImg.DecodePixelWidth = (int)width;
                        }
                        if (height > 0)
                        {
                            bmpImg.DecodePixelHeight = (int)height;
                        }
                        bmpImg.StreamSource = reader;
                        bmpImg.EndInit();
                        bmpImg.Freeze();
                        isrc = bmpImg;
                    }
                });
            }
            return isrc;
        }    // LoadImageAsyncForNamedResource

        /// <summary>
        /// async void, so callers cannot await it or catch its errors. The encoder is chosen by the
        /// extension in any letter case; any other extension writes nothing. The source must be a
        /// BitmapSource that can be read from a pool thread.
        /// </summary>
        public static async void SaveImageAsync(
            ImageSource isrc, String filename)
        {
            if (isrc != null && filename != null)
            {
                await Task.Run(() => {
                    BitmapEncoder encoder = null;
                    var ext = Path.GetExtension(filename);
                    ext = ext == null ? null : ext.ToLower();
                    switch (ext)
                    {
                        case ".bmp":
                            encoder = new BmpBitmapEncoder();
                            break;
                        case ".gif":
                            encoder = new GifBitmapEncoder();
                            break;
                        case ".jpg": case ".jpeg":
                            encoder = new JpegBitmapEncoder();
                            break;
                        case ".png":
                            encoder = new PngBitmapEncoder();
                            break;
                        case ".tif": case ".tiff":
                            encoder = new TiffBitmapEncoder();
                            break;
                    }
                    if (encoder != null)
                    {
                        encoder.Frames.Add(BitmapFrame.Create(
                            (BitmapSource)isrc));
                        try
                        {
                            using (FileStream writer = new FileStream(
                                filename, FileMode.Create, FileAccess.Write))
                            {
                                encoder.Save(writer);
                            }
                        }
                        catch (IOException) { }
                    }
                });
            }
        }    // SaveImageAsync

        /// <summary>
        /// Snapshots elem at 96 DPI from its RenderSize, with sizes truncated, so 100.7 becomes 100
        /// pixels. A null or zero-size element clears the image. deAlpha converts to Bgr24, so the
        /// result has no alpha channel.
        /// </summary>
        public static void SetImageSource(this Image img, UIElement elem,
            Boolean deAlpha = false)
        {
            if (elem == null || elem.RenderSize.Width == 0
                || elem.RenderSize.Height == 0)
            {
                img.Source = null;
                return;
            }

            var rtb = new RenderTargetBitmap(
                (int)elem.RenderSize.Width, (int)elem.RenderSize.Height,
                96, 96, PixelFormats.Pbgra32);
            rtb.Render(elem);
            // Frozen, so the image can be read on another thread, as SaveImageAsync does.
            rtb.Freeze();
            if (!deAlpha)
            {
                img.Source = rtb;
            }
            else
            {
                BitmapSource converted = new FormatConvertedBitmap(
                    rtb, PixelFormats.Bgr24, null, 0);
                WriteableBitmap final = new WriteableBitmap(converted);
                final.Freeze();
                img.Source = final;
            }
        }    // SetImageSource

        /// <summary>
        /// optimizeDecodeSize decodes at the Image's ActualWidth and ActualHeight; before layout
        /// both are 0, so the full size is decoded.
        /// </summary>
        public static void SetImageSource(
            Image img, String uriString, Boolean optimizeDecodeSize = false)
        {
            if (img != null)
            {
                if (optimizeDecodeSize)
                {
                    img.Source = LoadImage(
                        uriString,
                        (uint)img.ActualWidth,
                        (uint)img.ActualHeight);
                }
                else
                {
                    img.Source = LoadImage(uriString);
                }
            }
        }    // SetImageSource

        public static void SetImageSource(
            Image img, Uri uri, Boolean optimizeDecodeSize = false)
        {
            if (img != null)
            {
                if (optimizeDecodeSize)
                {
                    img.Source = LoadImage(
                        uri,
                        (uint)img.ActualWidth,
                        (uint)img.ActualHeight);
                }
                else
                {
                    img.Source = LoadImage(uri);
                }
            }
        }    // SetImageSource

        /// <summary>
        /// Source is set after the await on the caller's context; a failed or missing load sets it
        /// to null.
        /// </summary>
        public static async void SetImageSourceAsync(
            this Image img, String uriString, Boolean optimizeDecodeSize = false)
        {
            if (img != null)
            {
                if (optimizeDecodeSize)
                {
                    img.Source = await LoadImageAsync(
                        uriString,
                        (uint)img.ActualWidth,
                        (uint)img.ActualHeight);
                }
                else
                {
                    img.Source = await LoadImageAsync(uriString);
                }
            }
        }    // SetImageSourceAsync

        public static async void SetImageSourceAsync(
            Image img, Uri uri, Boolean optimizeDecodeSize = false)
        {
            if (img != null)
            {
                if (optimizeDecodeSize)
                {
                    img.Source = await LoadImageAsync(
                        uri,
                        (uint)img.ActualWidth,
                        (uint)img.ActualHeight);
                }
                else
                {
                    img.Source = await LoadImageAsync(uri);
                }
            }
        }    // SetImageSourceAsync

        /// <summary>
        /// On an IOException it tries once with resNameAlt; the retry passes no alternate, so it
        /// does not retry again. A null resNameAlt clears Source. Other exceptions leave Source
        /// unchanged.
        /// </summary>
        public static async void SetImageSourceAsyncForNamedResource(
            Image img, String resName, Boolean optimizeDecodeSize = false,
            String resNameAlt = null)
        {
            if (img != null)
            {
                try
                {
                    if (optimizeDecodeSize)
                    {
                        img.Source = await LoadImageAsyncForNamedResource(
                            resName,
                            (uint)img.ActualWidth,
                            (uint)img.ActualHeight);
                    }
                    else
                    {
                        img.Source = await LoadImageAsyncForNamedResource(
                            resName);
                    }
                }
                catch (IOException)
                {
                    SetImageSourceAsyncForNamedResource(
                        img, resNameAlt, optimizeDecodeSize);
                }
                catch (Exception)
                {
                }
            }
        }    // SetImageSourceAsyncForNamedResource
    }    // SwissArmyTools
}    // Caldafen.Bigbox.Utils.Fu
