/*
 * Loads images from resources in the application package and keeps each one in a single shared
 * cache, so repeated requests for the same path get the same ImageSource back. Instance creates
 * the one cache lazily; getImage checks the path-keyed dictionary and, on a miss, decodes the
 * resource through BitmapSourceFromResource and GetResourceSteam.
 */
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System;
using System.Windows.Threading;
using System.Collections.Generic;
using System.Windows.Resources;

namespace traffic4all
{
    public class ImageCache
    {
        private static ImageCache instance;

        private static object syncObj = new object();

        private Dictionary<string, ImageSource> _images;

        public static ImageCache Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncObj)
                    {
                        // This second null check inside the lock stops two threads that both saw
                        // null from each creating a cache.
                        if (instance == null)
                        {
                            instance = new ImageCache();
                        }
                    }
                }

                return instance;
            }
        }

        private ImageCache()
        {
            this._images = new Dictionary<string, ImageSource>();
        }

        public ImageSource getImage(string path)
        {
            if (!this._images.ContainsKey(path))
            {
                // If loading throws, nothing is stored, so the next call for the same path tries
                // again.
                this._images[path] = ImageCache.BitmapSourceFromResource(path);
            }
            return this._images[path];
        }

        public static ImageSource BitmapSourceFromResource(string path)
        {
            BitmapImage source = new BitmapImage();
            using (Stream stream = ImageCache.GetResourceSteam(path))
            {
                source.SetSource(stream);
            }
            return source;
        }

        public static Stream GetResourceSteam(string path)
        {
            System.Uri uri = new System.Uri(path, UriKind.Relative);
            StreamResourceInfo streamResourceInfo = Application.GetResourceStream(uri);
            return streamResourceInfo.Stream;
        }
    }
}
