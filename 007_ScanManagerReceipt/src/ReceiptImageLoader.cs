using System;
using System.Threading;
using System.Threading.Tasks;

namespace ScanManagerReceipt
{
    /// <summary>
    /// Loads preview images in the background for one database controller. Only the newest
    /// request is answered: an image that finishes after a newer request was made is dropped.
    /// The callback runs on a worker thread.
    /// </summary>
    internal class ReceiptImageLoader
    {
        static ReceiptImageLoader instance;

        int latestRequest;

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
            int request = Interlocked.Increment(ref latestRequest);
            Task.Run(async () =>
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

                if (request != Volatile.Read(ref latestRequest))
                {
                    image?.Dispose();
                    return;
                }

                onLoaded?.Invoke(image);
            });
        }
    }
}
