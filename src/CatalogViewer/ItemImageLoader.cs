/*
 * Loads catalog thumbnails on two background worker tasks that poll two shared queues under one
 * mutex: catalog items, whose image is set on the item, and callback requesters, which are told
 * the thumbnail file path or that it failed. Worker 0 serves requesters first, while the other
 * worker takes them only once the item queue is empty. Each job finds or creates a small and a
 * large JPEG thumbnail on disk, and items fall back to a shared error image on any failure.
 * Workers idle until Start is called and keep polling until Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using Common;

namespace CatalogViewer
{
    internal class ItemImageLoader : IDisposable
    {
        /// <summary>
        /// Selects which thumbnail an item gets: Small loads the base file and any other value
        /// loads the "-L" file. It also decides whether an item counts as already loaded.
        /// </summary>
        public ThumbSize ThumbSize;

        private const int thread_count = 2;
        private volatile bool paused;
        private readonly Mutex mutex = new Mutex();
        private readonly MemoryStream ErrorIconSource;
        private readonly List<CatalogItem> itemList = new List<CatalogItem>();
        private BitmapImage ErrorImage;
        private readonly List<CallbackableRequester> requesterList = new List<CallbackableRequester>();
        /// <summary>
        /// Starts true, so the constructor's workers only sleep until Start is called.
        /// </summary>
        private volatile bool stopped = true; 
        private volatile bool disposed;
        private readonly Task[] workers = new Task[thread_count];
        
        public ItemImageLoader()
        {
            // The icon is copied into memory so the error bitmap can be decoded later, from any
            // thread.
            var sri = Application.GetResourceStream(new Uri("pack://application:,,,/NorreVo;component/Resources/Error.png", UriKind.Absolute));
            if (sri != null)
            {
                using (var stream = sri.Stream)
                {
                    ErrorIconSource = new MemoryStream();
                    stream.CopyTo(ErrorIconSource);
                    ErrorIconSource.Position = 0;
                }
            }

            for (int i = 0; i < thread_count; i++)
            {
                int id = i;
                // The index is copied into a local so each task gets its own id and not the shared
                // loop variable.
                workers[i] = Task.Run(() => { Proc(id); });
            }
        }

        
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Workers check this flag on each pass, so each one exits within one sleep
                // interval of at most 500 ms. WaitAll returns once they have all left.
                disposed = true;
                Task.WaitAll(workers);
                // Waits for the mutex to be free before closing it.
                mutex.WaitOne();
                mutex.ReleaseMutex();
                mutex.Close();
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void Add(CatalogItem item)
        {
            // Adding work clears a pause but not a stop.
            paused = false;
            if (IsSkip(item))
                return;
            
            mutex.WaitOne();
            // Duplicates are ignored, so an item queued twice is loaded once.
            if (!itemList.Contains(item))
                itemList.Add(item);
            mutex.ReleaseMutex();
        }
        
        public void Add(CallbackableRequester item)
        {
            paused = false;
            mutex.WaitOne();
            requesterList.Add(item);
            mutex.ReleaseMutex();
        }
        
        public void Add(List<CallbackableRequester> items)
        {
            paused = false;
            mutex.WaitOne();
            requesterList.AddRange(items);
            mutex.ReleaseMutex();
        }
        
        public void Cancel()
        {
            mutex.WaitOne();
            itemList.Clear();
            mutex.ReleaseMutex();
        }

        public void CancelRequesters()
        {
            mutex.WaitOne();
            requesterList.Clear();
            mutex.ReleaseMutex();
        }
        
        public void Pause(bool pause = true)
        {
            paused = pause;
        }

        public void Stop()
        {
            stopped = true;
        }

        public void Start()
        {
            stopped = false;
        }

        public class CallbackableRequester
        {
            public string ZipFileName { get; set; }
            public string IdName { get; set; }
            public Action<string> Loaded { get; set; }
            public Action Errored { get; set; }
        }
        
        /// <summary>
        /// Returns true when the item already shows an image of the current size class. For
        /// example, with LoadedSize Small and ThumbSize Small it is skipped, and with LoadedSize
        /// Small and ThumbSize not Small it is reloaded. Both cases require SourceEnabled.
        /// </summary>
        private bool IsSkip(CatalogItem item)
        {
            if (item.SourceEnabled)
            {
                if (item.LoadedSize == ThumbSize.Small && ThumbSize == ThumbSize.Small)
                    return true;
                else if (item.LoadedSize != ThumbSize.Small && ThumbSize != ThumbSize.Small)
                    return true;
            }
            return false;
        }

        void Proc(int threadid)
        {
            while (!disposed)
            {
                if (paused || stopped)
                {
                    Thread.Sleep(100);
                    continue;
                }

                mutex.WaitOne();

                // The mutex is released before sleeping so Add and Cancel are not blocked while
                // the queue is idle.
                if (itemList.Count == 0 && requesterList.Count == 0)
                {
                    mutex.ReleaseMutex();
                    Thread.Sleep(500);
                    continue;
                }

                bool takeRequester = false;
                if (threadid == 0)
                    takeRequester = true;
                else if (itemList.Count == 0)
                    takeRequester = true;
                // When both lists are non-empty on entry, this branch or the item branch always
                // has work. Worker 0 with no requesters falls through to a non-empty item list,
                // and other workers only take requesters when the item list is empty. This keeps
                // itemList[0] in range.
                if (takeRequester && requesterList.Count > 0)
                {
                    // Requesters are served newest first, while items are served oldest first.
                    var req = requesterList.Last();
                    requesterList.RemoveAt(requesterList.Count - 1);
                    // The lock is released before the slow thumbnail work so other threads can
                    // queue and dequeue meanwhile.
                    mutex.ReleaseMutex();

                    try
                    {
                        var filename = GetOrCreateThumbnailFile(req.ZipFileName, req.IdName);
                        if (filename != null && req.Loaded != null)
                            req.Loaded(filename);
                        if (filename == null)
                            req.Errored?.Invoke();
                        continue;
                    }
                    catch (Exception ex)
                    {
                        SysLog.WriteError(this, ex.ToString());
                        req.Errored?.Invoke();
                        continue;
                    }
                }

                var item = itemList[0];
                itemList.RemoveAt(0);
                mutex.ReleaseMutex();

                // The item is checked again because ThumbSize or its state may have changed while
                // it waited in the queue.
                if (IsSkip(item))
                    continue;

                try
                {
                    if (item.HasError || item.DBEntry.TotalPages < 0)
                    {
                        item.Image = GetErrorImage();
                        item.LoadedSize = ThumbSize;
                        item.SourceEnabled = true;
                        continue;
                    }

                    string thumb_path = GetOrCreateThumbnailFile(item.Uri.LocalPath, item.DBEntry.ID);
                    if (thumb_path == null)
                    {
                        // Setting TotalPages to -1 makes later passes for this item go straight to
                        // the error image without retrying extraction.
                        item.DBEntry.TotalPages = -1;
                        item.DBEntry.OpenCount++;
                        item.Image = GetErrorImage();
                        item.LoadedSize = ThumbSize;
                        item.SourceEnabled = true;
                        continue;
                    }
                    if (ThumbSize != ThumbSize.Small)
                        thumb_path = thumb_path.Substring(0, thumb_path.Length - 4) + "-L.jpg";

                    var bi = new BitmapImage();
                    bi.BeginInit();
                    // OnLoad decodes the whole file in EndInit and does not keep it open.
                    // IgnoreImageCache rereads the file even if the same URI was loaded before.
                    bi.CacheOption = BitmapCacheOption.OnLoad;
                    bi.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                    bi.UriSource = new Uri(thumb_path, UriKind.Absolute);
                    bi.EndInit();
                    // A frozen bitmap can be used by the UI thread even though it was created on a
                    // worker.
                    bi.Freeze();

                    item.Image = bi;
                    item.LoadedSize = ThumbSize;
                    item.SourceEnabled = true;
                }
                catch (Exception ex)
                {
                    item.HasError = true;
                    item.Image = GetErrorImage();
                    item.LoadedSize = ThumbSize;
                    item.SourceEnabled = true;
                    SysLog.WriteError(this, ex.ToString());
                }
            }
        }

        /// <summary>
        /// Returns the small thumbnail path and makes sure its "-L" companion exists too. It
        /// returns null when no source image can be found, and it rethrows write failures after a
        /// one-second delay.
        /// </summary>
        private string GetOrCreateThumbnailFile(string zip_path, string file_id)
        {
            string thumb_path = Config.v.CustomThumbnailDirectoryPath + @"\" + file_id + ".jpg";
            string large_thumb_path = Config.v.CustomThumbnailDirectoryPath + @"\" + file_id + "-L.jpg";
            // The custom directory is used only when both files exist there. Otherwise both paths
            // move to the standard directory, and any missing files are created there.
            if (!File.Exists(thumb_path) || !File.Exists(large_thumb_path))
            {
                thumb_path = Config.v.ThumbnailDirectoryPath + @"\" + file_id + ".jpg";
                large_thumb_path = Config.v.ThumbnailDirectoryPath + @"\" + file_id + "-L.jpg";
            }

            if (!File.Exists(thumb_path) || !File.Exists(large_thumb_path))
            {
                BitmapImage bi = null;
                if (zip_path.EndsWith(".zip", StringComparison.OrdinalIgnoreCase) ||
                    zip_path.EndsWith(".cbz", StringComparison.OrdinalIgnoreCase) ||
                    zip_path.EndsWith(".epub", StringComparison.OrdinalIgnoreCase))
                    bi = ImagingUtility.GetTopImageInZip(zip_path, 500);
                else if (zip_path.EndsWith(".rar", StringComparison.OrdinalIgnoreCase) ||
                         zip_path.EndsWith(".cbr", StringComparison.OrdinalIgnoreCase))
                    bi = ImagingUtility.GetTopImageInRar(zip_path, 500);
                else
                    bi = ImagingUtility.GetTopImageInFolder(zip_path, 500);

                if (bi == null)
                    return null;

                try
                {
                    // Each size is written only if it is missing, so an existing file is kept.
                    if (!File.Exists(thumb_path))
                        ImagingUtility.SaveBitmap(ImagingUtility.ResizeBitmap(bi, 150, 0), thumb_path, ImagingUtility.FileFromat.JPEG);
                    if (!File.Exists(large_thumb_path))
                        ImagingUtility.SaveBitmap(ImagingUtility.ResizeBitmap(bi, 500, 0), large_thumb_path, ImagingUtility.FileFromat.JPEG);
                }
                catch
                {
                    Thread.Sleep(1000);
                    throw;
                }
            }

            return thumb_path;
        }

        private readonly object GetErrorImageLockObject = new object();
        /// <summary>
        /// Uses double-checked locking, so the bitmap is built once. Because of the cache, width
        /// only takes effect on the first call.
        /// </summary>
        private BitmapImage GetErrorImage(int width = 200)
        {
            if (ErrorImage != null)
                return ErrorImage;

            lock (GetErrorImageLockObject)
            {
                if (ErrorImage != null)
                    return ErrorImage;

                var bi = new BitmapImage();
                bi.BeginInit();
                bi.DecodePixelWidth = width;
                bi.CacheOption = BitmapCacheOption.OnLoad;
                bi.CreateOptions = BitmapCreateOptions.None;
                bi.StreamSource = ErrorIconSource;
                bi.EndInit();
                bi.Freeze();
                ErrorImage = bi;
            }

            return ErrorImage;
        }
    }
}
