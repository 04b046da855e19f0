/*
 * Lists the currencies in the static currencyList array as a list box with alternating row
 * backgrounds and turns a tap into a stored choice. The selection handler reads
 * MainPage.whichButton to decide which static slot gets the chosen name, such as
 * MainPage.fromCurrencyName or CurrencyEdit.editToCurrencyName, and also mirrors some choices into
 * IsolatedStorageSettings. It then navigates to MainPage with MainPage.pivotPage set, or back to
 * CurrencyEdit for edits. The array order is the contract that ties a list row index back to its
 * currency string, so callers must set whichButton before navigating here.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.IO.IsolatedStorage;
using Microsoft.Phone.Controls;
using System.Collections.ObjectModel;

namespace Currencies
{
    public partial class CurrencyList : PhoneApplicationPage
    {
        public CurrencyList()
        {
            InitializeComponent();
            // change the background color of the list because the styles in App.xaml don't seem to work so I had to do it manually
            string myColor = "#393939";
            // The theme check reads the page resource PhoneLightThemeVisibility, which is Visible
            // only under the light theme, and then swaps in the light-theme stripe colour.
            System.Windows.Visibility visibility = (System.Windows.Visibility)this.Resources["PhoneLightThemeVisibility"];
            if (visibility == System.Windows.Visibility.Visible)
            {
                myColor = "#FCF6CF";
            }
            // Rows are built in array order, so row i of the list box always shows
            // currencyList[i], which the selection handler relies on.
            for (int i = 0; i < currencyList.Length; i++)
            {
                // Integer division makes i / 2 * 2 equal i only for even i, giving even rows a
                // transparent background and odd rows the stripe colour. For example, i = 3 gives
                // 3 / 2 = 1, then 1 * 2 = 2, which is not 3, so row 3 is striped.
                currencyItems.Add(new CurrencyEditItem()
                {
                    name = currencyList[i],
                    backgroundColor = (i / 2 * 2 == i) ? "Transparent" : myColor
                });
            }
            // The items are added before the collection is bound, so the list shows every currency
            // on its first layout.
            CurrencyListBox.ItemsSource = currencyItems;
        }

        /// <summary>
        /// The field initializer runs before the constructor body, so the collection already exists
        /// when the loop fills it.
        /// </summary>
        ObservableCollection<CurrencyEditItem> currencyItems =
            new ObservableCollection<CurrencyEditItem>();

        /// <summary>
        /// The selected index is mapped back to a string in currencyList, and that string is what
        /// gets stored, not the index. The branch taken depends on the string in
        /// MainPage.whichButton, and a value that matches none of the four cases stores nothing but
        /// still returns to MainPage.
        /// </summary>
        private void CurrencyListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            IsolatedStorageSettings appSettings = IsolatedStorageSettings.ApplicationSettings;
            // Pivot 1 is the default return page; only the news choice changes it to 2.
            int tempPivotPage = 1;
            int tempIndex = CurrencyListBox.SelectedIndex;
            // SelectedIndex is -1 when the selection is cleared, including the reset below, and
            // then nothing is stored and only the navigation runs.
            if (tempIndex != -1)
            {
                // The from and to choices update both the static used at runtime and the persisted
                // settings key, so the two stay in step.
                if (MainPage.whichButton.Equals("from"))
                {
                    // when choosing FROM dropdown, save the new item in a static variable for ease of access. Also put in IsolatedStorage in case user kills the app
                    MainPage.fromCurrencyName = currencyList[tempIndex];
                    appSettings["currencyFrom"] = currencyList[tempIndex];
                }
                else if (MainPage.whichButton.Equals("to"))
                {
                    appSettings["currencyTo"] = currencyList[tempIndex];
                    MainPage.toCurrencyName = currencyList[tempIndex];
                }
                else if (MainPage.whichButton.Equals("news"))
                {
                    MainPage.defaultNewsCurrency = currencyList[tempIndex];
                    appSettings["currencyNews"] = currencyList[tempIndex];
                    // A news currency returns to pivot page 2 instead of the default page.
                    tempPivotPage = 2;
                }
                else if (MainPage.whichButton.Equals("edit"))
                {
                    // Inside the edit flow, CurrencyEdit.editWhichButton picks the target, and any
                    // value other than "from" writes the to currency. These edits go only to
                    // CurrencyEdit's statics and are not written to settings here.
                    if (CurrencyEdit.editWhichButton.Equals("from"))
                    {
                        CurrencyEdit.editFromCurrencyName = currencyList[tempIndex];
                    }
                    else
                    {
                        CurrencyEdit.editToCurrencyName = currencyList[tempIndex];
                    }
                    // Back to the edit page, and not on to MainPage below.
                    NavigationService.Navigate(new Uri("/CurrencyEdit.xaml", UriKind.Relative));
                    // The early return skips both the selection reset and the pivotPage
                    // assignment, leaving MainPage.pivotPage as it was.
                    return;
                }
                // Clearing the selection lets the same row raise SelectionChanged again if it is
                // tapped next time.
                CurrencyListBox.SelectedIndex = -1;
            }
            // The pivot index is stored in a static before navigating so MainPage can pick it up
            // as shared state.
            MainPage.pivotPage = tempPivotPage;
            NavigationService.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
        }

        /// <summary>
        /// Each entry is a display name, then " - ", then a code, and CurrencyService takes the
        /// text after the first '-' as the query code, so a name must not contain a hyphen.
        /// Changing the order shifts which currency each row index maps to.
        /// </summary>
        public static string[] currencyList =
        {
            "U.S. Dollar - USD",
            "Euro - EUR",
            "UAE Dirham - AED",
            "Albanian Lek - ALL",
            "Neth Antilles Guilder - ANG",
            "Argentine Peso - ARS",
            "Australian Dollar - AUD",
            "Aruba Florin - AWG",
            "Barbados Dollar - BBD",
            "Bangladesh Taka - BDT",
            "Bulgarian Lev - BGN",
            "Bahreini Dinar - BHD",
            "Burundi Franc - BIF",
            "Bermuda Dollar - BMD",
            "Brunei Dollar - BND",
            "Bolivian Boliviano - BOB",
            "Brazilian Real - BRL",
            "Bahamian Dollar - BSD",
            "Bhutan Ngultrum - BTN",
            "Botswana Pula - BWP",
            "Belarus Rouble - BYR",
            "Belize Dollar - BZD",
            "Canadian Dollar - CAD",
            "Swiss Franc - CHF",
            "Chilean Peso - CLP",
            "Chinese Yuan - CNY",
            "Colombian Peso - COP",
            "Costa Rica Colon - CRC",
            "Cuban Peso - CUP",
            "Czech Koruna - CZK",
            "Dijibouti Franc - DJF",
            "Danish Krone - DKK",
            "Dominican Peso - DOP",
            "Algerian Dinar - DZD",
            "Equador Sucre - ECS",
            "Estonian Kroon - EEK",
            "Egyptian Pound - EGP",
            "Eritrea Nakfa - ERN",
            "Ethopian Birr - ETB",
            "Fiji Dollar - FJD",
            "Falkland Island Pound - FKP",
            "British Pound - GBP",
            "Ghanian Cedi - GHC",
            "Gibraltar Pound - GIP",
            "Gambian Dalasi - GMD",
            "Guinea Franc - GNF",
            "Guatemala Quetzal - GTQ",
            "Guyana Dollar - GYD",
            "Honduras Lempira - HNL",
            "Hong Kong Dollar - HKD",
            "Croatian Kuna - HRK",
            "Haiti Gourde - HTG",
            "Hungarian Forint - HUF",
            "Indonesian Rpiah - IDR",
            "Israeli Shekel - ILS",
            "Indian Rupee - INR",
            "Iraqui Dinar - IQD",
            "Iran Rial - IRR",
            "Iceland Krona - ISK",
            "Jamaican Dollar - JMD",
            "Jordania Dinar - JOD",
            "Japanese Yen - JPY",
            "Kenyan Shilling - KES",
            "Cambodia Riel - KHR",
            "Comoros Franc - KMF",
            "Korean Won - KRW",
            "Kuwaiti Dinar - KWD",
            "Cayman Islands Dollar - KYD",
            "Kazakhstan Tenge - KZT",
            "Lao Kip - LAK",
            "Lebanese Pound - LBP",
            "Sri Lanka Rupee - LKR",
            "Liberian Dollar - LRD",
            "Lesoto Loti - LSL",
            "Lithuanian Lita - LTL",
            "Latvian Lat - LVL",
            "Libyan Dinar - LYD",
            "Moroccan Dirham - MAD",
            "Moldovan Leu - MDL",
            "Macedonian Denar - MKD",
            "Myanmar Kyat - MMK",
            "Mongolian Tukrik - MNT",
            "Macau Pataca - MOP",
            "Mauritania Ougulya - MRO",
            "Maltese Lira - MTL",
            "Mauritius Rupee - MUR",
            "Maledives Rufiyaa - MVR",
            "Malawi Kwacha - MWK",
            "Mexican Peso - MXN",
            "Malaysian Ringgit - MYR",
            "Namibian Dollar - NAD",
            "Nigerian Naira - NGN",
            "Nicaragua Cordoba - NIO",
            "Norwegian Krone - NOK",
            "Nepalese Rupee - NPR",
            "North Korean Won - NPW",
            "New Zealand Dollar - NZD",
            "Omani Rial - OMR",
            "Panama Balboa - PAB",
            "Peruvian Nuevo Sol - PEN",
            "Papua New Guinea Kina - PGK",
            "Philipine Peso - PHP",
            "Pakistani Rupee - PKR",
            "Polish Zloty - PLN",
            "Paraquayan Guarani - PYG",
            "Qatar Rial - QAR",
            "Romanian New Leu - RON",
            "Russian Roubel - RUB",
            "Rwanda Franc - RWF",
            "Saudi Arabian Riyal - SAR",
            "Solomon Islands Dollar - SBD",
            "Seychelles Rupee - SCR",
            "Sudanese Pound - SDG",
            "Swedish Krona - SEK",
            "Singapore Dollar - SGD",
            "St Helena Pound - SHP",
            "Slovenian Tolar - SIT",
            "Slovak Koruna - SKK",
            "Sierra Leone Leone - SLL",
            "Somali Shilling - SOS",
            "Sao Tome Dobra - STD",
            "El Salvador Colon - SVC",
            "Syrian Pound - SYP",
            "Swaziland Lilageni - SZL",
            "Thai Baht - THB",
            "Tunisian Dinar - TND",
            "Tonga Pa\'ang - TOP",
            "Turkish Lira - TRY_",
            "Trinidad & Tobago Dollar - TTD",
            "Taiwan Dollar - TWD",
            "Tanzanian Shilling - TZS",
            "Ukraine Hryvnia - UAH",
            "Ugandan Shilling - UGX",
            "Uruguayan New Peso - UYU",
            "Venezuelan Bolivar - VEB",
            "Vietnam Dong - VND",
            "Vanuatu Vatu - VUV",
            "Samoa Tala - WST",
            "CFA Franc (BEAC) - XAF",
            "Silver Ounces - XAG",
            "Aluminium Ounces - XAL",
            "Gold Ounces - XAU",
            "East Caribbean Dollar - XCD",
            "CFA Franc (BCEAO) - XOF",
            "Paladium Ounces - XPD",
            "Pacific Franc - XPF",
            "Platinum Ounces - XPT",
            "Yemen Riyal - YER",
            "South African Rand - ZAR",
            "Zambian Kwacha - ZMK",
            "Zimbabwe Dollar - ZWD",
        };
    }
}
