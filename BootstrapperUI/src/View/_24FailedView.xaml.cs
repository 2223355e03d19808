/*
 * Code-behind for a WPF user control; its constructor only loads the control's markup.
 */
using MigrationRunner;
using System.Windows;
using System.Windows.Controls;

namespace BootstrapperUI.View
{
    /// <summary>
    /// Interaction logic for _24FailedView.xaml
    /// </summary>
    public partial class _24FailedView : UserControl
    {
        public _24FailedView()
        {
            InitializeComponent();
        }
    }
}
