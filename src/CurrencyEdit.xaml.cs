/*
 * Keeps the user's list of currency pairs. It loads the list from isolated storage or from the
 * main page's default, adds the pair built from the from and to buttons, and deletes a tapped pair
 * after the user confirms. Each change is saved twice: as "editList" with plain "AAA/BBB" entries,
 * and as "currencyList" with each entry prefixed "CURRENCY:", which MainPage reads when it starts.
 * The from and to buttons hand off to the currency list page through editWhichButton and the
 * static names.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Collections.ObjectModel;
using System.IO.IsolatedStorage;

namespace Currencies
{
    public partial class CurrencyEdit : PhoneApplicationPage
    {
        /// <summary>
        /// Tells the currency list page which of this page's two names to fill in: "from" or "to".
        /// </summary>
        public static string editWhichButton = "from";
        public static string editFromCurrencyName = "U.S. Dollar - USD"; 
        public static string editToCurrencyName = "EURO - EUR";
        /// <summary>
        /// The collection the ListBox shows; its order is the order that is saved.
        /// </summary>
        ObservableCollection<string> editList = null;
        ObservableCollection<CurrencyEditItem> editItems = null;

        IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;

        // Constructor
        public CurrencyEdit()
        {
            InitializeComponent();
            InitializeSettings();
            EditFromButton.Content = editFromCurrencyName;
            EditToButton.Content = editToCurrencyName;            
        }

        private void InitializeSettings()
        {
            // With nothing saved, the default list is used with its "CURRENCY:" prefixes removed,
            // giving "EURUSD,USDJPY,..." and so on.
            string curList = MainPage.DEFAULT_CURRENCY.Replace("CURRENCY:", "");
            if (settings.Contains("editList") && settings["editList"] != null && !settings["editList"].Equals(""))
                curList = (string)settings["editList"];

            String normalColor = "#393939";
            // Theme resource: in the light theme, odd rows get a lighter shade.
            Visibility visibility = (Visibility)Resources["PhoneLightThemeVisibility"];
            if (visibility == Visibility.Visible)
                normalColor = "#FCF6CF";            

            string[] curListArray = curList.Split(new char[] { ',' });
            editList = new ObservableCollection<string>();
            editItems = new ObservableCollection<CurrencyEditItem>();

            for (int count = 0; count < curListArray.Length; count++)
            {
                string curPair = curListArray[count];
                if (curPair.IndexOf('/') == -1)
                {
                    // A bare six-letter code gets a slash after its third letter, so "EURUSD"
                    // becomes "EUR/USD"; entries saved in "editList" already have one.
                    curPair = curPair.Insert(3, "/");
                }
                editList.Add(curPair);
                // (count / 2) * 2 == count holds for even counts, so rows 0, 2 and 4 are
                // transparent and odd rows get normalColor.
                editItems.Add(new CurrencyEditItem() { name = curPair, backgroundColor = (count / 2) * 2 == count ? "Transparent" : normalColor });                
            }

            lstCurrencyEdit.ItemsSource = editList;
        }

        private void EditFromButton_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Uri("/CurrencyList.xaml", UriKind.Relative));
            editWhichButton = "from";
        }

        private void EditToButton_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Uri("/CurrencyList.xaml", UriKind.Relative));
            editWhichButton = "to";
        }

        private void EditAddButton_Click(object sender, RoutedEventArgs e)
        {
            // Uses the same '-' split as MainPage, so "EURO - EUR" gives "EUR".
            string fromCurr = editFromCurrencyName.Substring(editFromCurrencyName.IndexOf('-') + 1).Trim();
            string toCurr = editToCurrencyName.Substring(editToCurrencyName.IndexOf('-') + 1).Trim();
            string newCurrPair = fromCurr + "/" + toCurr;
            // No duplicate check is made, so adding the same pair twice stores it twice.
            editList.Add(newCurrPair);
            string[] editListArray = editList.ToArray();
            // The list holds at least the pair just added, so index 0 exists.
            string curList = editListArray[0];
            string curListFields = "CURRENCY:" + editListArray[0];
            // Joins the entries with commas, so ["EUR/USD","USD/JPY"] gives "EUR/USD,USD/JPY" and
            // "CURRENCY:EUR/USD,CURRENCY:USD/JPY"; MainPage strips the slashes when it loads
            // "currencyList".
            for (int count = 1; editListArray.Length > 1 && count < editListArray.Length; count++)
            {
                curList += "," + editListArray[count];
                curListFields += ",CURRENCY:" + editListArray[count];
            }
            settings["editList"] = curList;
            settings["currencyList"] = curListFields;

            lstCurrencyEdit.ItemsSource = editList;
        }

        private void lstCurrencyEdit_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int selectedIdx = lstCurrencyEdit.SelectedIndex;
            // SelectedIndex is -1 when the selection is cleared, so no prompt appears then.
            if (selectedIdx != -1)
            {
                if (MessageBox.Show("Do you want to delete the currency pair: " + lstCurrencyEdit.Items[selectedIdx].ToString() + "?", "Delete Confirm", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    // The pair is removed before the strings are rebuilt, so the saved lists no
                    // longer contain it.
                    editList.RemoveAt(selectedIdx);
                    string[] editListArray = editList.ToArray();
                    // Once the last pair has been removed, both lists are saved as empty strings.
                    string curList = editListArray.Length > 0 ? editListArray[0] : "";
                    string curListFields = editListArray.Length > 0 ? "CURRENCY:" + editListArray[0] : "";
                    for (int count = 1; editListArray.Length > 1 && count < editListArray.Length; count++)
                    {
                        curList += "," + editListArray[count];
                        curListFields += ",CURRENCY:" + editListArray[count];
                    }
                    settings["editList"] = curList;
                    settings["currencyList"] = curListFields;

                    lstCurrencyEdit.ItemsSource = editList;
                }
            }
        }
        private void EditBackButton_Click(object sender, RoutedEventArgs e)
        {
            // The main page's constructor reads this; a saved "currentPivotIndex" is applied
            // later, in OnNavigatedTo, and overrides it.
            MainPage.pivotPage = 0;
            NavigationService.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
        }
    }
}
