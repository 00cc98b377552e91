/*
 * Code-behind for a user control whose constructor only loads its XAML-defined content through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace TUSB_0224ADM_FFT {
    /// <summary>
    /// SolriVoLogo.xaml の相互作用ロジック
    /// </summary>
    public partial class SolriVoLogo : UserControl {
        public SolriVoLogo() {
            this.InitializeComponent();
        }

    }
}
