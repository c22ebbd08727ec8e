/*
 * Keeps a process-wide cache of BitmapImages keyed by URI string and loads each one from disk or
 * over the web. AddImage runs on the WPF dispatcher under Locker: it either reports an
 * already-loaded image at once or records the caller's callback and starts DownloadImage on a pool
 * thread. DownloadImage fetches the bytes off the UI thread, then marshals back to the dispatcher
 * to build the BitmapImage, store it, fire the callbacks with a result code, and clear them.
 * GetImage lets any thread read the cached image without waiting for a download.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Media.Imaging;

namespace UserCenter.Utils
{
    public class ImageCacher
    {
        /// <summary>
        /// These three strings are the cacheResult values passed to ImageChanged callbacks.
        /// </summary>
        public const string IMAGE_ALREADY_CACHED = "ImageAlreadyCached";
        public const string IMAGE_DOWNLOADED = "ImageDownloaded";
        public const string IMAGE_DOWNLOAD_FAILED = "ImageDownloadFailed";
        public delegate void ImageChanged(string uriString, string cacheResult, BitmapImage image);

        /// <summary>
        /// An entry exists from the first request onward. Image stays null until a download
        /// succeeds, and ImageChangedHandler holds the callbacks still waiting for it.
        /// </summary>
        private class ImageCacherItem
        {
            public string UrlString = "";
            public ImageChanged ImageChangedHandler;
            public BitmapImage Image;
        }

        /// <summary>
        /// Created lazily by whichever of AddImage or GetImage runs first.
        /// </summary>
        private static Dictionary<string, ImageCacherItem> Images = null;
        private static readonly object Locker = new object();

        public static void AddImage(string uriString, ImageChanged imageChanged = null)
        {
            // Invoke is synchronous, so for an image that is already loaded, the callback runs on
            // the UI thread before AddImage returns.
            Application.Current.Dispatcher.Invoke(() =>
            {
                lock (Locker)
                {
                    try
                    {
                        if (ImageCacher.Images == null)
                        {
                            MiscUtils.WriteAccountDebugLog("No cached images now", "AddImage");
                            ImageCacher.Images = new Dictionary<string, ImageCacherItem>();
                        }

                        if (ImageCacher.Images.ContainsKey(uriString) == true)
                        {
                            MiscUtils.WriteAccountDebugLog("Already has an item that to cache the image", "AddImage");
                            ImageCacherItem item = ImageCacher.Images[uriString];

                            // A loaded image is reported straight away, and no download starts.
                            if (item.Image != null)
                            {
                                MiscUtils.WriteAccountDebugLog("The image data already cached", "AddImage");

                                if (imageChanged != null)
                                {
                                    imageChanged(uriString, IMAGE_ALREADY_CACHED, item.Image);
                                }
                                return;
                            }
                            else
                            {
                                MiscUtils.WriteAccountDebugLog("The image data not cached now, try to cache again", "AddImage");
                                // Delegate equality stops the same callback from being queued
                                // twice for one pending entry. Adding null changes nothing.
                                if ((item.ImageChangedHandler == null) || (!item.ImageChangedHandler.GetInvocationList().Contains(imageChanged)))
                                {
                                    item.ImageChangedHandler += imageChanged;
                                }

                                // Each request for an entry that is not yet loaded, including one
                                // whose earlier download failed, starts a new fetch. This is how
                                // failed images get retried.
                                System.Threading.Tasks.Task.Run(() =>
                                {
                                    ImageCacher.DownloadImage(uriString);
                                });
                            }
                        }
                        else
                        {
                            // First request for this URI: record the entry before the download
                            // starts, so DownloadImage finds it when it finishes.
                            ImageCacherItem item = new ImageCacherItem();
                            item.UrlString = uriString;
                            item.ImageChangedHandler += imageChanged;
                            ImageCacher.Images[uriString] = item;
                            System.Threading.Tasks.Task.Run(() =>
                            {
                                ImageCacher.DownloadImage(uriString);
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        MiscUtils.WriteAccountExceptionLog(ex, "", "AddImage");
                    }
                }
            });
        }

        /// <summary>
        /// Returns null when the URI was never requested or its download has not yet succeeded.
        /// Callers that need the image later must use AddImage's callback.
        /// </summary>
        public static BitmapImage GetImage(string uriString)
        {
            BitmapImage image = null;

            lock (Locker)
            {
                if (ImageCacher.Images == null)
                {
                    ImageCacher.Images = new Dictionary<string, ImageCacherItem>();
                }
                else
                {
                    image = ImageCacher.Images.ContainsKey(uriString) == true ? ImageCacher.Images[uriString].Image : null;
                }
            }

            return image;
        }

        /// <summary>
        /// Runs on a pool thread. Only the file read or network fetch happens here; all cache
        /// updates and callbacks are marshalled onto the dispatcher.
        /// </summary>
        private static void DownloadImage(string uriString)
        {
            try
            {
                Uri uri = new Uri(uriString);
                byte[] data = null;
                MiscUtils.WriteAccountDebugLog("Begin to get image from " + uriString, "DownloadImage");
                if (uri.IsFile == true)
                {
                    data = File.ReadAllBytes(uri.LocalPath);
                    MiscUtils.WriteAccountDebugLog("It's a File, data readed", "DownloadImage");
                }
                else
                {
                    using (WebClient client = new WebClient())
                    {
                        data = client.DownloadData(uri);
                    }
                    MiscUtils.WriteAccountDebugLog("It is not a File, data downloaded", "DownloadImage");
                }

                // BitmapImage creation, the cache write, and the callbacks happen on the UI
                // thread, which is also where AddImage touches the same entries.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (ImageCacher.Images.ContainsKey(uriString) == true)
                    {
                        ImageCacherItem item = ImageCacher.Images[uriString];
                        if (data != null)
                        {
                            BitmapImage image = new BitmapImage();
                            image.BeginInit();
                            // OnLoad decodes the whole stream during EndInit, so the image does
                            // not depend on the MemoryStream afterwards.
                            image.CacheOption = BitmapCacheOption.OnLoad;
                            image.StreamSource = new MemoryStream(data);
                            image.EndInit();
                            item.Image = image;

                            if (item.ImageChangedHandler != null)
                            {
                                item.ImageChangedHandler(uriString, IMAGE_DOWNLOADED, item.Image);
                            }
                        }
                        else
                        {
                            if (item.ImageChangedHandler != null)
                            {
                                item.ImageChangedHandler(uriString, IMAGE_DOWNLOAD_FAILED, null);
                            }
                        }

                        // Clearing the handlers after notifying means each queued callback fires
                        // at most once per completed download. The entry stays, so later AddImage
                        // calls with a loaded image return immediately.
                        item.ImageChangedHandler = null;
                    }
                });
            }
            catch (Exception ex)
            {
                MiscUtils.WriteAccountExceptionLog(ex, "", "DownloadImage");
                // After a failed read, fetch or decode, the waiting callbacks receive
                // IMAGE_DOWNLOAD_FAILED with a null image. The entry keeps a null Image, so the
                // next AddImage for this URI tries again.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (ImageCacher.Images.ContainsKey(uriString) == true)
                    {
                        ImageCacherItem item = ImageCacher.Images[uriString];
                        if (item.ImageChangedHandler != null)
                        {
                            item.ImageChangedHandler(uriString, IMAGE_DOWNLOAD_FAILED, null);
                        }
                        item.ImageChangedHandler = null;
                    }
                });
            }
        }
    }
}
