/*
 * Code-behind for the borderless main window: moving it by dragging, the caption buttons, saving a
 * PNG of the screen grid, committing text box edits on Enter and dimming stack panels on click.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Markup;

namespace TUSB_0224ADM_FFT
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();

            // Left-button presses anywhere the event reaches let the user drag the window.
            this.MouseLeftButtonDown += (o, e) =>
            {
                DragMove();
            };
            
        }

        private void SaveButtonClicked(object sender, RoutedEventArgs e)
        {

            // Starts at 96 and scales by the device transform, e.g. 150% display scaling gives 144
            // DPI.
            Point dpiScale = new Point(96, 96);
            PresentationSource source = PresentationSource.FromVisual(Application.Current.MainWindow);
            if (null != source && null != source.CompositionTarget)
            {
                dpiScale.X *= source.CompositionTarget.TransformToDevice.M11;
                dpiScale.Y *= source.CompositionTarget.TransformToDevice.M22;
            }

            // Pixel size is the grid's ActualWidth and ActualHeight in device-independent units
            // cast to int.
            RenderTargetBitmap bitmap = new RenderTargetBitmap((int)GridScreen.ActualWidth, (int)GridScreen.ActualHeight, dpiScale.X, dpiScale.Y, PixelFormats.Pbgra32);
            bitmap.Render(GridScreen);
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));

            DateTime now = DateTime.Now;
            // Time-stamped name such as 20240131_093005_042.png, relative to the current working
            // directory.
            string filename = now.Year.ToString("D4") + now.Month.ToString("D2") + now.Day.ToString("D2") + "_" + now.Hour.ToString("D2") + now.Minute.ToString("D2") + now.Second.ToString("D2") + "_" + now.Millisecond.ToString("D3")+".png";
            try
            {
                // FileMode.Create overwrites an existing file; any failure to open or write shows
                // the error box.
                using (FileStream fs = System.IO.File.Open(filename, System.IO.FileMode.Create))
                {
                    encoder.Save(fs);
                }
            }
            catch
            {
                MessageBox.Show("同盟のファイルが既に存在するかアクセス権がありません．", "ファイルを作成できません．", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void CloseButtonClicked(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void MaximizeRestoreButtonClicked(object sender, RoutedEventArgs e)
        {
            WindowState = ((WindowState == WindowState.Normal) ? WindowState.Maximized : WindowState.Normal);
        }

        private void MinimizeButtonClicked(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void TextBox_KeyUp(object sender, KeyEventArgs e)
        {
            if(e.Key != Key.Return) { return; }

            TextBox textBox = sender as TextBox;
            if(null == textBox) { return; }

            // Pushes the typed text to the bound source on Enter, so the settings change without
            // the box losing focus.
            textBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            return;
        }

        private void StackPanel_MouseLeftButtonDown(object sender,MouseButtonEventArgs e)
        {
            StackPanel stackPanel = sender as StackPanel;
            if(null == stackPanel) { return; }

            // Each click lowers opacity by 0.25: 1.0, 0.75, 0.5, 0.25, 0.0, then the next click
            // goes to -0.25 and resets to 1.0.
            stackPanel.Opacity -= 0.25;
            if (stackPanel.Opacity < 0.0){ stackPanel.Opacity = 1.0; }
            return;
        }
    }
}
