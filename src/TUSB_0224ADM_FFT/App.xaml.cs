using System.Windows;

namespace TUSB_0224ADM_FFT {
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application {
    }
}
