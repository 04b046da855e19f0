using System;
using System.IO;
using System.Net;
using System.Windows.Media.Imaging;

namespace Currencies
{
    /// <summary>
    /// Downloads a picture over http, the picture twin of DownloadHttpResource. The download is
    /// asynchronous; ImageDownLoadDone hands on the picture and its bytes once it is complete.
    /// </summary>
    public class DownloadImage
    {
        public delegate void ImageDownLoadDoneEvent(bool error, BitmapImage image, byte[] imageArray);

        private WebClient client;

        public DownloadImage()
        {
            client = new WebClient();
            client.AllowReadStreamBuffering = true;
            client.OpenReadCompleted += new OpenReadCompletedEventHandler(client_OpenReadCompleted);
        }

        public event ImageDownLoadDoneEvent ImageDownLoadDone;

        void client_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            try
            {
                // A failed request throws here and is only logged, and the picture stays empty.
                Stream stream = e.Result;
                byte[] imageArray = new byte[stream.Length];
                stream.Position = 0;
                stream.ReadExactly(imageArray, 0, imageArray.Length);
                stream.Close();

                BitmapImage image = new BitmapImage();
                image.SetSource(new MemoryStream(imageArray));
                ImageDownLoadDone(false, image, imageArray);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine("Failed! ... \r\n" + ex.ToString());
            }
        }

        public void GetWebPicture(string location)
        {
            client.OpenReadAsync(new Uri(location));
        }
    }
}
