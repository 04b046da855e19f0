/*
 * Passes the tapped row's index to the chart page through the static ChartView.chartSelectedItem
 * and then navigates there, so the index travels as shared state rather than in the URI.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;

namespace Currencies
{
    public partial class ChartList : PhoneApplicationPage
    {
        public ChartList()
        {
            InitializeComponent();
        }

        private void ChartListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ChartView.chartSelectedItem = ChartListBox.SelectedIndex;
            NavigationService.Navigate(new Uri("/ChartView.xaml", UriKind.Relative));
        }
    }
}
