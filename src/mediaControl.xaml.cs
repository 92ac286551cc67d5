/*
 * A user control whose checkbox callers can check or clear from code to select or deselect it.
 */
using System.Windows.Controls;

namespace Audio_Splitter
{
    public partial class mediaControl : UserControl
    {
        public mediaControl()
        {
            // Builds the checkbox declared in XAML, which SelectAll and DeselectAll need.
            InitializeComponent();
        }

        public void SelectAll()
        {
            checkBoxSelectmedia.IsChecked = true;
        }

        public void DeselectAll()
        {
            checkBoxSelectmedia.IsChecked = false;
        }
    }
}
