/*
 * Shows a full-size exchange-rate chart for the pair chosen on the main page, over the time range
 * picked by chartSelectedItem, and goes to the chart list when tapped. The constructor builds the
 * image request from MainPage's static names, and the handler puts the downloaded bitmap into
 * FullChart.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace Currencies
{
    public partial class ChartView : PhoneApplicationPage
    {
        /// <summary>
        /// Index into chartTypes, set before navigating here; it must stay within 0 to 6.
        /// </summary>
        public static int chartSelectedItem = 0;
        string fromCurr;
        string toCurr;
        string[] chartTypes = new string[] {"1d", "5d", "1m", "3m", "6m", "1y", "2y"};

        public ChartView()
        {            
            // Keeps the text after the first '-', so "U.S. Dollar - USD" gives "USD"; a name with
            // no '-' gives IndexOf -1, and the whole name is kept.
            fromCurr = MainPage.fromCurrencyName.Substring(MainPage.fromCurrencyName.IndexOf('-') + 1).Trim();
            toCurr = MainPage.toCurrencyName.Substring(MainPage.toCurrencyName.IndexOf('-') + 1).Trim();            

            InitializeComponent();

            var chartType = chartTypes[chartSelectedItem];
            var chartUrl = "http://ichart.finance.yahoo.com/z?q=l&l=on&a=v&t=" + chartType + "&s=" + fromCurr + toCurr + "=X";            
            var chartDownloader = new DownloadImage();
            chartDownloader.GetWebPicture(chartUrl);
            chartDownloader.ImageDownLoadDone += new DownloadImage.ImageDownLoadDoneEvent(ImageDownLoadEventMethod);
        }       

        void ImageDownLoadEventMethod(bool error, System.Windows.Media.Imaging.BitmapImage image, byte[] imageArray)
        {
            FullChart.Source = image;
        }

        private void Chart_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            NavigationService.Navigate(new Uri("/ChartList.xaml", UriKind.Relative));
        }


        
    }
}
