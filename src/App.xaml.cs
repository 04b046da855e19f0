using System.Windows;
using Microsoft.Phone.Controls;

namespace Currencies
{
    public partial class App : Application
    {
        /// <summary>
        /// The frame that hosts the app's pages; the phone navigates it to the manifest's first page.
        /// </summary>
        public PhoneApplicationFrame RootFrame { get; private set; }

        public App()
        {
            InitializeComponent();
            RootFrame = new PhoneApplicationFrame();
            RootVisual = RootFrame;
        }
    }
}
