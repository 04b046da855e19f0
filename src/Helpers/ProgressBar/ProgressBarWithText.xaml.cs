/*
 * User control that pairs a progress indicator with a caption, exposed as the ShowProgress and
 * Text dependency properties. Both default to hidden with an empty caption.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Currencies.Helpers.ProgressBar
{
    public partial class ProgressBarWithText : UserControl
    {
        public static readonly DependencyProperty ShowProgressProperty = DependencyProperty.Register("ShowProgress", typeof(bool), typeof(ProgressBarWithText), new PropertyMetadata(false));
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(ProgressBarWithText), new PropertyMetadata(""));

        public ProgressBarWithText()
        {
            InitializeComponent();
            // The data context is set on the inner panel, not on the control, so the panel's
            // bindings reach these properties while the control's own DataContext stays free for
            // its parent.
            stackPanel.DataContext = this;
        }

        public bool ShowProgress
        {
            get
            {
                return (bool)GetValue(ShowProgressProperty);
            }
            set
            {
                SetValue(ShowProgressProperty, value);
            }
        }

        public string Text
        {
            get
            {
                return (string)GetValue(TextProperty);
            }
            set
            {
                SetValue(TextProperty, value);
            }
        }

    }
}
