using System;
using System.Threading.Tasks;

namespace ScanManagerReceipt
{
    /// <summary>
    /// Loads preview images in the background for one database controller, one at a time in
    /// the order asked, and answers every request: the list and the editor previews share it, and
    /// a rotation asks both, the one on screen first. The callback runs on a worker thread.
    /// </summary>
    internal class ReceiptImageLoader
    {
        static ReceiptImageLoader instance;

        readonly object queueLock = new object();
        Task queue = Task.CompletedTask;

        ReceiptImageLoader(IDataBaseController dataBaseController)
        {
            DataBaseController = dataBaseController;
        }

        public static ReceiptImageLoader Instance
        {
            get { return instance; }
        }

        public static void Initialize(IDataBaseController dataBaseController)
        {
            instance = new ReceiptImageLoader(dataBaseController);
        }

        public IDataBaseController DataBaseController { get; }

        public void LoadImage(LoadReceiptInfo info, Action<ESMImage> onLoaded)
        {
            lock (queueLock)
            {
                queue = queue.ContinueWith(_ => Load(info, onLoaded), TaskScheduler.Default).Unwrap();
            }
        }

        async Task Load(LoadReceiptInfo info, Action<ESMImage> onLoaded)
        {
            ESMImage image = null;
            try
            {
                image = await ReceiptDataUtility.LoadImage(DataBaseController, info.Receipt, info.FocusRect, info.PageIndex);
            }
            catch (Exception)
            {
                image = null;
            }

            onLoaded?.Invoke(image);
        }
    }
}
