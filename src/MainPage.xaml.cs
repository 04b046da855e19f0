/*
 * Main screen: it converts a typed amount between two chosen currencies, shows a small chart of
 * the pair, lists quotes for a saved set of pairs and lists currency news. The constructor checks
 * the network, then StartLoadingData restores saved choices and requests both the chart image and
 * the quote for the single pair. Their callbacks set Chart.Source and dExchRate, which calc uses.
 * Selecting the first pivot item requests quotes for every pair in DEFAULT_CURRENCY and builds the
 * list. Choices pass between pages through public static fields such as whichButton,
 * fromCurrencyName and pivotPage, and persist in isolated storage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using System.Diagnostics;
using System.Windows.Media.Imaging;
using System.Collections.ObjectModel;
using System.IO.IsolatedStorage;
using System.Globalization;

namespace Currencies
{
    public partial class MainPage : PhoneApplicationPage
    {        
        /// <summary>
        /// Units of toCurr per one fromCurr, read from the quote reply; it stays 0 until the first
        /// quote is parsed.
        /// </summary>
        public double dExchRate;
        /// <summary>
        /// Pair codes such as "EURUSD", one per row of lstCurrencies and in the same order, so a
        /// row index picks its pair.
        /// </summary>
        public string[] currencyArr;
        /// <summary>
        /// A comma-separated query; InitializeSettings may replace it with the saved
        /// "currencyList", slashes removed.
        /// </summary>
        public static string DEFAULT_CURRENCY = "CURRENCY:EURUSD,CURRENCY:USDJPY,CURRENCY:GBPUSD,CURRENCY:CADUSD,CURRENCY:USDHKD,CURRENCY:USDCNY,CURRENCY:AUDUSD,CURRENCY:USDCHF,CURRENCY:USDMXN";
        public static string fromCurrencyName = "U.S. Dollar - USD";
        public static string toCurrencyName = "EURO - EUR";
        public static string defaultNewsCurrency = "U.S. Dollar - USD";
        /// <summary>
        /// Field initialisers run before the constructor, so these codes start from the static
        /// names, which another page may already have changed.
        /// </summary>
        string fromCurr = fromCurrencyName.Substring(fromCurrencyName.IndexOf('-') + 1).Trim();
        string toCurr = toCurrencyName.Substring(toCurrencyName.IndexOf('-') + 1).Trim();
        IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
        /// <summary>
        /// The currency list page reads this to decide which choice to update: "from", "to", "news"
        /// or "edit".
        /// </summary>
        public static string whichButton = "from";
        /// <summary>
        /// The pivot item the page opens on; CurrencyEdit resets it to 0.
        /// </summary>
        public static int pivotPage = 0;
        public DownloadImage chartDownloader;
        public static string chartUrl = "http://chart.finance.yahoo.com/t?lang=en-US&region=US&width=300&height=180&s=USDEUR=X";

        /// <summary>
        /// Set true when loading starts and false once the pair-list download finishes.
        /// </summary>
        public static readonly DependencyProperty IsSearchingProperty = DependencyProperty.Register("IsSearching", typeof(bool), typeof(Page), new PropertyMetadata(false));

        // Constructor
        public MainPage()
        {
            bool ifNetwork = System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable();
            if (!ifNetwork)
            {
                MessageBox.Show("No network connection. The application will terminate.");
            }
            else
            {
                InitializeComponent();
                IsSearching = true;
                StartLoadingData();
            }
        }

        private void StartLoadingData()
        {
            InitializeSettings();
            FromButton.Content = fromCurrencyName;
            ToButton.Content = toCurrencyName;
            currencyPivot.SelectedIndex = pivotPage;
            ButtonCurrencyNews.Content = defaultNewsCurrency;

            // The two codes are joined without a separator, so "USD" and "EUR" request "USDEUR=X".
            chartUrl = "http://chart.finance.yahoo.com/t?lang=en-US&region=US&width=300&height=180&s=" + fromCurr + toCurr + "=X";
            chartDownloader = new DownloadImage();
            // The handler is attached before the request starts, so even a fast reply reaches it.
            chartDownloader.ImageDownLoadDone += new DownloadImage.ImageDownLoadDoneEvent(ImageDownLoadEventMethod);
            chartDownloader.GetWebPicture(chartUrl);

            // For example "CURRENCY:USDEUR"; the reply goes to RateDownLoadEventMethod.
            string url = "http://finance.google.com/finance/info?client=ig&q=CURRENCY:" + fromCurr + toCurr;
            DownloadHttpResource rateDownloader = new DownloadHttpResource();
            rateDownloader.DownLoadDone += new DownloadHttpResource.DownLoadDoneEvent(RateDownLoadEventMethod);
            rateDownloader.GetWebResource(url);
        }

        /// <summary>
        /// Each saved value replaces the static default only if it is present and non-null, and the
        /// short codes are worked out again so they match the names.
        /// </summary>
        private void InitializeSettings()
        {
            if (settings.Contains("currencyFrom") && settings["currencyFrom"] != null)
            {
                fromCurrencyName = (string)settings["currencyFrom"];
                fromCurr = fromCurrencyName.Substring(fromCurrencyName.IndexOf('-') + 1).Trim();
            }
            if (settings.Contains("currencyTo") && settings["currencyTo"] != null)
            {
                toCurrencyName = (string)settings["currencyTo"];
                toCurr = toCurrencyName.Substring(toCurrencyName.IndexOf('-') + 1).Trim();
            }
            if (settings.Contains("currencyNews") && settings["currencyNews"] != null)
            {
                defaultNewsCurrency = (string)settings["currencyNews"];
            }
            // An empty saved list, left when every pair was deleted, keeps the default.
            if (settings.Contains("currencyList") && settings["currencyList"] != null && !settings["currencyList"].Equals(""))
            {
                DEFAULT_CURRENCY = (string)settings["currencyList"];
                DEFAULT_CURRENCY = DEFAULT_CURRENCY.Replace("/", "");
            }
        }

        /// <summary>
        /// Caches each non-empty reply under "currencyResult" and falls back to that cache when a
        /// reply is empty, so the last known rate can still be used.
        /// </summary>
        void RateDownLoadEventMethod(bool error, string str)
        {
            if (str != null && !str.Equals(""))
            {
                settings["currencyResult"] = str;
            }
            else
            {
                if (settings.Contains("currencyResult") && settings["currencyResult"] != null && !settings.Equals(""))
                {
                    str = (string)settings["currencyResult"];
                }
            }
            // With no reply and none cached there is no rate to read.
            if (str == null || str.Equals(""))
            {
                return;
            }
            // Stripping the comment marker and the brackets leaves "key":"value" pairs joined by
            // commas; the rate is then read by position, as the fourth pair, not by key.
            str = str.Replace("//", "");
            str = str.Replace("[", "");
            str = str.Replace("{", "");
            str = str.Replace("]", "");
            str = str.Replace("}", "");

            string[] stockArr = str.Split(new char[] { ',' });
            // A reply with fewer than four comma-separated parts throws here, outside the try
            // block.
            string strStock = stockArr[3];
            // Splits on every ':', so for "l" : "1.25" the value is strArray[1], which then loses
            // its quotes and spaces to give 1.25.
            string[] strArray = strStock.Split(new char[] { ':' });
            if ((strArray != null) && (strArray.Length > 1))
            {
                try
                {
                    strStock = strArray[1];
                    strStock = strStock.Replace("\"", "");
                    strStock = strStock.Trim();
                    // The service writes the rate with a '.', whatever the phone's region. A parse
                    // failure is only logged, and the previous rate stays in dExchRate.
                    dExchRate = Double.Parse(strStock, CultureInfo.InvariantCulture);
                    calc();
                }
                catch (Exception exception)
                {
                    Debug.WriteLine("Failed! ... \r\n" + exception.ToString());
                }
            }
        }

        /// <summary>
        /// The bitmap is assigned whatever the error flag says.
        /// </summary>
        void ImageDownLoadEventMethod(bool error, BitmapImage image, byte[] imageArray)
        {
            Chart.Source = image;
        }

        private void FromButton_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Uri("/CurrencyList.xaml", UriKind.Relative));
            whichButton = "from";
        }

        private void ToButton_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Uri("/CurrencyList.xaml", UriKind.Relative));
            whichButton = "to";
        }

        public bool IsSearching
        {
            get
            {
                return (bool)GetValue(IsSearchingProperty);
            }
            set
            {
                SetValue(IsSearchingProperty, value);
            }
        }

        /// <summary>
        /// Starts a news fetch each time the page is shown; on success lstNews gets a new
        /// collection holding the returned items in order, and failures are only logged.
        /// </summary>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // Without a network the constructor skipped InitializeComponent, so there are no controls.
            if (currencyPivot == null)
            {
                return;
            }
            CurrencyService.GetCurrencyNews(
                (rssItems) =>
                {                    

                    ObservableCollection<RssItem> items = new ObservableCollection<RssItem>();
                    
                    foreach (RssItem rssItem in rssItems)
                    {                
                        items.Add(rssItem);
                    }
                    
                    lstNews.ItemsSource = items;
                },
                (exception) =>
                {
                    Debug.WriteLine(exception);
                },
                null
            );            
            // Restores the pivot item saved by OnNavigatedFrom; this runs after the constructor
            // set pivotPage, so the saved index wins. The stored value must be an int for the
            // cast.
            if (settings.Contains("currentPivotIndex") && settings["currentPivotIndex"] != null)
            {
                currencyPivot.SelectedIndex = (int)settings["currentPivotIndex"];
            }
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            if (currencyPivot == null)
            {
                return;
            }
            settings["currentPivotIndex"] = currencyPivot.SelectedIndex;            
        }

        private void AmountInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            calc();
        }

        private void AmountInput_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Only the listed platform key codes reach the text box; every other key is marked
            // handled and dropped.
            if (e.PlatformKeyCode == 190 || (e.PlatformKeyCode >= 48 && e.PlatformKeyCode <= 57))
            {
                e.Handled = false;
            }
            else
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Works out both directions from one amount: amount × dExchRate in toCurr, and amount ÷
        /// dExchRate in fromCurr. For example, "10" at rate 0.8 gives "10 USD = 8.0000 EUR" and "10
        /// EUR = 12.5000 USD". While dExchRate is still 0, the double division gives infinity
        /// rather than throwing.
        /// </summary>
        private void calc()
        {
            string strAmount = AmountInput.Text;
            // Empty input leaves the previous results on screen.
            if (!"".Equals(strAmount))
            {
                try
                {
                    // The amount box takes only digits and '.', whatever the phone's region.
                    double exchAmount = Double.Parse(strAmount, CultureInfo.InvariantCulture);                    
                    double finalAmount = exchAmount * dExchRate;
                    // "N4" uses the current culture, so group and decimal separators follow the
                    // phone's region even though the input is parsed invariantly.
                    string amount = finalAmount.ToString("N4");
                    string strResult = strAmount + " " + fromCurr;
                    strResult += " = ";
                    strResult += amount + " " + toCurr;
                    Result.Text = strResult;

                    string reverseFinalAmount = (exchAmount / dExchRate).ToString("N4");
                    string strReverseResult = strAmount + " " + toCurr;
                    strReverseResult += " = ";
                    strReverseResult += reverseFinalAmount + " " + fromCurr;
                    ReverseResult.Text = strReverseResult;
                }
                catch (Exception exception)
                {
                    Debug.WriteLine("Failed! ... \r\n" + exception.ToString());
                }
            }
        }

        private void Chart_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // ChartView reads fromCurrencyName and toCurrencyName in their "Name - CODE" form.
            NavigationService.Navigate(new Uri("/ChartView.xaml", UriKind.Relative));
        }

        private void currencyPivot_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Item 0 is the pair list, and it is fetched again each time that item is selected.
            if (currencyPivot.SelectedIndex == 0)
            {
                // DEFAULT_CURRENCY is sent as one comma-separated query, such as
                // "CURRENCY:EURUSD,CURRENCY:USDJPY".
                string fullUrl = "http://finance.google.com/finance/info?client=ig&q=" + DEFAULT_CURRENCY;
                DownloadHttpResource currenciesDownloader = new DownloadHttpResource();
                currenciesDownloader.GetWebResource(fullUrl);
                currenciesDownloader.DownLoadDone += new DownloadHttpResource.DownLoadDoneEvent(CurrenciesDownLoadEventMethod);
                // The application bar shows only on the pair list and is hidden on items 1 and 2.
                ApplicationBar.IsVisible = true;
            }
            if (currencyPivot.SelectedIndex == 1)
            {
                ApplicationBar.IsVisible = false;
            }

            if (currencyPivot.SelectedIndex == 2)
            {
                ApplicationBar.IsVisible = false;
            }

        }

        void CurrenciesDownLoadEventMethod(bool error, string str)
        {
            IsSearching = false;
            // A failed download leaves the list as it was.
            if (error)
            {
                return;
            }
            // Each quote object after the first begins with ",{", which becomes ';' before the
            // other brackets are removed, so the split gives one string per quote.
            str = str.Replace(",{", ";");
            str = str.Replace("//", "");
            str = str.Replace("[", "");
            str = str.Replace("{", "");
            str = str.Replace("]", "");
            str = str.Replace("}", "");

            string[] stockCurArr = str.Split(new char[] { ';' });
            currencyArr = new string[stockCurArr.Length];

            ObservableCollection<Currency> items = new ObservableCollection<Currency>();

            for (int count = 0; count < stockCurArr.Length; count++)
            {
                string curStr = stockCurArr[count];
                // Inside a quote, each field after the first begins with ',"', which becomes ';',
                // so the fields split apart while commas not followed by a quote stay inside
                // values.
                curStr = curStr.Replace(",\"", ";");
                string[] stockArr = curStr.Split(new char[] { ';' });
                // The second field holds the pair code, taken from after its first ':', so "t" :
                // "EURUSD" gives EURUSD.
                currencyArr[count] = processItem(stockArr[1]);
                string changeColor = "White";

                Dictionary<string, string> fields = new Dictionary<string, string>();
                for (int count2 = 0; count2 < stockArr.Length; count2++)
                {
                    string fieldAndValue = stockArr[count2];
                    // The key comes before the first ':' and the value after it, both trimmed and
                    // stripped of quotes; a field with no ':' throws, and so does a repeated key,
                    // in Add.
                    string field = fieldAndValue.Substring(0, fieldAndValue.IndexOf(':')).Trim();
                    field = field.Replace("\"", "");
                    string value = fieldAndValue.Substring(fieldAndValue.IndexOf(':') + 1).Trim();
                    value = value.Replace("\"", "");
                    fields.Add(field, value);
                }
                // The sign of the change picks the colour: '+' is green, '-' is red, and anything
                // else stays white.
                if (fields["c"].StartsWith("+")) changeColor = "LimeGreen";
                if (fields["c"].StartsWith("-")) changeColor = "Red";

                String normalColor = "#393939";
                Visibility visibility = (Visibility)Resources["PhoneLightThemeVisibility"];
                if (visibility == Visibility.Visible)
                    normalColor = "#FCF6CF";
                
                items.Add(new Currency()
                {
                    name = fields["t"].Insert(3, "/"),
                    price = fields["l"],
                    change = fields["c"],
                    changePer = fields["cp"] + "%",
                    tradeTime = fields["lt"],                    
                    changeColor = changeColor,
                    backgroundColor = (count / 2) * 2 == count ? "Transparent" : normalColor
                });
            }

            lstCurrencies.ItemsSource = items;
        }

        /// <summary>
        /// Returns the text after the first ':', without quotes or surrounding spaces; with no ':',
        /// IndexOf gives -1 and the whole string is kept.
        /// </summary>
        private string processItem(string str)
        {
            string processedStr = str.Substring(str.IndexOf(':') + 1);
            processedStr = processedStr.Replace("\"", "");
            processedStr = processedStr.Trim();
            return processedStr;
        }

        private void ButtonCurrencyNews_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Uri("/CurrencyList.xaml", UriKind.Relative));
            whichButton = "news";
        }

        private void lstCurrencies_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int selectedIdx = lstCurrencies.SelectedIndex;
            if (selectedIdx != -1)
            {
                // Splits "EURUSD" into "EUR" and "USD"; these have no '-', so ChartView's split
                // keeps them whole.
                string currencyPair = currencyArr[lstCurrencies.SelectedIndex];
                fromCurrencyName = currencyPair.Substring(0, 3);
                toCurrencyName = currencyPair.Substring(3);
                NavigationService.Navigate(new Uri("/ChartView.xaml", UriKind.Relative));
            }
        }

        private void ButtonNewsRefresh_Click(object sender, RoutedEventArgs e)
        {
            // Navigates to this same page with a query added, so the page loads again and its
            // requests run again.
            NavigationService.Navigate(new Uri(NavigationService.Source + "?Refresh=true", UriKind.Relative));
        }

        private void ApplicationBarMenuItemEdit_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/CurrencyEdit.xaml", UriKind.Relative));
            whichButton = "edit";            
        }

        private void ApplicationBarMenuItemRefresh_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri(NavigationService.Source + "?Refresh=true", UriKind.Relative));
        }

        private void ApplicationBarMenuItemFeedback_Click(object sender, EventArgs e)
        {
            // Opens the mail composer with the subject and recipient filled in; the user finishes
            // and sends the message.
            EmailComposeTask emailComposeTask = new EmailComposeTask();

            emailComposeTask.Subject = "Currencies - Feedback";
            emailComposeTask.To = "feedback@rates.example";
            emailComposeTask.Body = "";

            emailComposeTask.Show();
        }
    }
}
