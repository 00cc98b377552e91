/*
 * Provides the WPF plumbing, signal processing and rendering for a two-channel spectrum display.
 * Two attached behaviours forward a window's Closing and a grid's SizeChanged to bound commands,
 * and two converters map byte-based enums to int for binding. Extension methods turn a ClockSource
 * into a rate value, weight samples with a window function, and replace samples with a scaled
 * magnitude spectrum. FFTAnalyserScreen draws a grid, both traces and peak markers into the back
 * buffer of a WriteableBitmap by direct pointer writes. It publishes the peak readings as bindable
 * dependency properties. Every drawing call marks dirty rectangles, so drawing must run between
 * Lock and Unlock on the thread that owns the object.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.ComponentModel;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows.Threading;

namespace TUSB_0224ADM_FFT
{
    /// <summary>
    /// Attached behaviour that runs the bound ICommand when the Window it is set on starts closing;
    /// the command receives the CancelEventArgs, so it can set Cancel to keep the window open.
    /// </summary>
    public class PYWindow
    {
        #region 添付ビヘイビア
        //クロージングプロパティ
        public static readonly DependencyProperty ClosingProperty = DependencyProperty.RegisterAttached("Closing", typeof(ICommand), typeof(PYWindow), new UIPropertyMetadata(null, new PropertyChangedCallback(CommandPropertyChanged)));

        public static ICommand GetClosing(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(ClosingProperty);
        }

        public static void SetClosing(DependencyObject obj, ICommand value)
        {
            obj.SetValue(ClosingProperty, value);
        }

        //クロージングプロパティに向けたプロパティ値変更イベント
        private static void CommandPropertyChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            var window = depObj as Window;
            // Only Window targets are hooked; on any other object the value is stored but never
            // acted on.
            if (window == null)
            {
                return;
            }
            // Clearing the property to null leaves the handler attached; OnClosing then finds no
            // command and does nothing.
            if (!(e.NewValue is ICommand))
            {
                return;
            }

            // Removed first, so reassigning the command leaves one handler.
            window.Closing -= new CancelEventHandler(OnClosing);
            window.Closing += new CancelEventHandler(OnClosing);
        }

        //コマンドの実行
        private static void OnClosing(object sender, CancelEventArgs e)
        {
            var window = sender as Window;
            if (window == null)
            {
                return;
            }
            // The command is read back from the window at each close, so the most recently
            // assigned one runs; CanExecute is asked with null while Execute gets the event args.
            var command = GetClosing(window);
            if (command != null && command.CanExecute(null))
            {
                command.Execute(e);
            }
        }
        #endregion
    }

    /// <summary>
    /// Same pattern for Grid.SizeChanged: the bound command is executed with the
    /// SizeChangedEventArgs, which carry the new and previous sizes.
    /// </summary>
    public class PYGrid
    {
        #region 添付ビヘイビア
        //コマンドプロパティ
        public static readonly DependencyProperty CommandProperty = DependencyProperty.RegisterAttached("Command", typeof(ICommand), typeof(PYGrid), new UIPropertyMetadata(null, new PropertyChangedCallback(CommandPropertyChanged)));

        public static ICommand GetCommand(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(CommandProperty);
        }

        public static void SetCommand(DependencyObject obj, ICommand value)
        {
            obj.SetValue(CommandProperty, value);
        }

        //コマンドプロパティに向けたプロパティ値変更イベント
        private static void CommandPropertyChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            var grid = depObj as Grid;
            if (grid == null)
            {
                return;
            }
            if (!(e.NewValue is ICommand))
            {
                return;
            }

            // As with the closing behaviour, one SizeChanged handler whatever the reassignments.
            grid.SizeChanged -= new SizeChangedEventHandler(SizeChanged);
            grid.SizeChanged += new SizeChangedEventHandler(SizeChanged);
        }

        //コマンドの実行
        private static void SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The grid is taken from e.Source; if that is not a Grid the command is not run.
            var grid = e.Source as Grid;
            if (grid == null)
            {
                return;
            }
            var command = GetCommand(grid);
            if (command != null && command.CanExecute(null))
            {
                command.Execute(e);
            }
        }
        #endregion
    }

    [ValueConversion(typeof(InputSelect), typeof(int))]
    public class InputSelectToIntConverter : IValueConverter
    {
        /// <summary>
        /// Unboxing straight to byte works only when the boxed enum's underlying type is byte; any
        /// other boxed type throws InvalidCastException.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (int)(byte)value;
        }

        /// <summary>
        /// Expects a boxed int and narrows it to byte before the enum cast, so an int outside 0–255
        /// does not come back as the same number.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (InputSelect)(byte)(int)value;
        }
    }

    [ValueConversion(typeof(ClockSource), typeof(int))]
    public class ClockSourceToIntConverter : IValueConverter
    {
        /// <summary>
        /// Same byte-based unboxing rule as InputSelectToIntConverter, applied to ClockSource.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (int)(byte)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (ClockSource)(byte)(int)value;
        }
    }

    static class ExtensionFunction
    {        
        /// <summary>
        /// Members not listed, including values outside the enum, return NaN, which then spreads
        /// through any arithmetic that uses the result.
        /// </summary>
        public static double ToNumber(this ClockSource clock)
        {
            switch (clock)
            {
                case ClockSource.Clk512k: { return 512000.0; }
                case ClockSource.Clk256k: { return 256000.0; }
                case ClockSource.Clk128k: { return 128000.0; }
                case ClockSource.Clk64k: { return 64000.0; }
                case ClockSource.Clk400k: { return 400000.0; }
                case ClockSource.Clk200k: { return 200000.0; }
                case ClockSource.Clk100k: { return 100000.0; }
                case ClockSource.Clk50k: { return 50000.0; }
                case ClockSource.Clk352_865k: { return 352865.0; }
                case ClockSource.Clk176_432k: { return 176432.0; }
                case ClockSource.Clk88_2162k: { return 88216.2; }
                case ClockSource.Clk44_1081k: { return 44108.1; }
                case ClockSource.Clk384k: { return 384000.0; }
                case ClockSource.Clk192k: { return 192000.0; }
                case ClockSource.Clk96k: { return 96000.0; }
                case ClockSource.Clk48k: { return 48000.0; }
                default: { return double.NaN; }
            }
        }

        /// <summary>
        /// Each function takes x across [0, 1) of the record and peaks at x = 0.5: Hann gives 0 at
        /// x = 0 and 1 at 0.5, Hamming 0.08 and 1, Blackman 0 and 1, while flat top gives 0.004 and
        /// 4.64, so its gain is not normalised to 1.
        /// </summary>
        public static Func<double, double> GetFunc(this WindowFunction func)
        {
            switch (func)
            {                
                case WindowFunction.FLAT_TOP:           { return (double x) => { return 1.0 - 1.93 * Math.Cos(2.0 * Math.PI * x) + 1.29 * Math.Cos(4.0 * Math.PI * x) - 0.388 * Math.Cos(6.0 * Math.PI * x) + 0.032 * Math.Cos(8.0 * Math.PI * x); }; }
                case WindowFunction.HAMMING:            { return (double x) => { return 0.54 - 0.46 * Math.Cos(2.0 * Math.PI * x); }; }
                case WindowFunction.HANN:               { return (double x) => { return 0.5 - 0.5 * Math.Cos(2.0 * Math.PI * x); }; }
                case WindowFunction.SINE:               { return (double x) => { return Math.Sin(Math.PI * x); }; }
                case WindowFunction.BLACKMAN:           { return (double x) => { return 0.42 - 0.5 * Math.Cos(2.0 * Math.PI * x) + 0.08 * Math.Cos(4.0 * Math.PI * x); }; }                    
                // RECT and any unlisted value fall back to a constant 1, leaving samples
                // unchanged.
                case WindowFunction.RECT:
                default:                                { return (double x) => { return 1.0;}; }
            }
        }

        /// <summary>
        /// Scales the array in place and returns the same instance, so it can be chained straight
        /// into FFT.
        /// </summary>
        public static double[] ApplyWindowFunction(this double[] waveform, WindowFunction window)
        {
            Func<double,double> func = window.GetFunc();

            for (int i = 0; i < waveform.Length; i++)
            {
                // x = i / N never reaches 1, so the last sample is weighted at (N-1)/N; for N = 4
                // with HANN the weights are 0, 0.5, 1, 0.5.
                waveform[i] = waveform[i] * func((double)i / waveform.Length);
            }

            return waveform;
        }

        /// <summary>
        /// Overwrites the input with magnitudes and returns the same array; the transform size
        /// 2^exponent must not exceed waveform.Length, and only the first 2^exponent entries are
        /// transformed.
        /// </summary>
        public static double[] FFT(this double[] waveform, int exponent)
        {
            // y holds the imaginary parts and starts at zero because the input is real.
            double[] y = new double[waveform.Length];
            // f = -1 selects the negative twiddle angle and the 1/n scaling inside _FFTRFT.
            _FFTRFT(waveform, y, exponent, -1.0);

            for (int i = 0; i < waveform.Length; i++)
            {
                // After the 1/n scaling a real sinusoid of amplitude A gives A/2 in its bin and in
                // the mirror bin; the √2 factor turns that into A/√2, its RMS value, so A = 1
                // reads 0.707, about −3 dB after 20·log10. A constant 1 puts √2 in bin 0.
                waveform[i] = Math.Sqrt(waveform[i] * waveform[i] + y[i] * y[i]) * Math.Sqrt(2);
            }
            return waveform;
        }

        /// <summary>
        /// In-place radix-2 transform of the n = 2^l complex values in x (real) and y (imaginary);
        /// f sets the sign of the twiddle angle, and only a negative f also divides the results by
        /// n. Butterflies take natural-order input and leave the spectrum in bit-reversed order,
        /// which the last loop undoes.
        /// </summary>
        private static void _FFTRFT(double[] x, double[] y, int l, double f)
        {
            int i, j, n, m, mh, k, k1;
            double wr, wi, xt, yt, arg;
            // irev must start all zero because the first pass reads irev[0] as its twiddle index;
            // by the end irev[i] holds the bit reversal of i, e.g. [0, 2, 1, 3] for n = 4.
            int[] irev = new int[(int)(Math.Pow(2, l))];            
            n = (int)(Math.Pow(2, l));
            mh = n / 2;
            m = n / 2;
            arg = 2.0 * Math.PI / n;
            
            // m halves each pass (n/2, n/4, …, 1), pairing element i with i + m inside blocks of
            // 2m.
            while (m > 0)
            {
                for (int from = 0; from < n; from = from + 2 * m)
                {
                    // A block's twiddle index is half the value its first element got in the
                    // previous pass; for n = 4 the second pass uses k = 0 for the block at 0 and k
                    // = 1, angle −π/2 when f = −1, for the block at 2.
                    k = irev[from] / 2;
                    k1 = k + mh;
                    wr = Math.Cos(arg * k);
                    wi = Math.Sin(f * arg * k);
                    
                    for (i = from; i < from + m; i++)
                    {
                        j = i + m;
                        xt = x[j] * wr - y[j] * wi;
                        yt = y[j] * wr + x[j] * wi;
                        x[j] = x[i] - xt;
                        y[j] = y[i] - yt;
                        x[i] = x[i] + xt;
                        y[i] = y[i] + yt;
                        // The lower half of each block records k and the upper half k + n/2; these
                        // feed the next pass and end up as the bit-reversed indexes.
                        irev[i] = k;
                        irev[j] = k1;
                    }
                }
                m = m / 2;
            }

            if (f < 0)
            {
                for (i = 0; i < n; i++)
                {
                    x[i] = x[i] / n;
                    y[i] = y[i] / n;
                }
            }

            for (i = 0; i < n; i++)
            {
                var _irev = irev[i];
                // Swapping only when irev[i] > i exchanges each pair once; a second swap would
                // undo the first.
                if (_irev > i)
                {
                    double t;
                    t = x[i];
                    x[i] = x[_irev];
                    x[_irev] = t;
                    t = y[i];
                    y[i] = y[_irev];
                    y[_irev] = t;
                }
            }
        }
    }

    /// <summary>
    /// Renders the analyser view into a WriteableBitmap whose size fixes all geometry; as a
    /// DependencyObject it must be used from the thread that created it.
    /// </summary>
    class FFTAnalyserScreen : DependencyObject
    {
        public static readonly DependencyProperty ScreenBitmapSourceProperty =
            DependencyProperty.Register("ScreenBitmapSource", typeof(WriteableBitmap), typeof(FFTAnalyserScreen));

        public WriteableBitmap ScreenBitmapSource
        {
            get { return (WriteableBitmap)GetValue(ScreenBitmapSourceProperty); }
            set { SetValue(ScreenBitmapSourceProperty, value); }
        }

        /// <summary>
        /// The four peak readings are set only by DrawWaveform while peak markers are shown;
        /// otherwise they keep their last value, 0 before any update.
        /// </summary>
        public static readonly DependencyProperty Ch1PeakFrequencyProperty =
            DependencyProperty.Register("Ch1PeakFrequency", typeof(double), typeof(FFTAnalyserScreen));

        public double Ch1PeakFrequency
        {
            get { return (double)GetValue(Ch1PeakFrequencyProperty); }
            set { SetValue(Ch1PeakFrequencyProperty, value); }
        }

        public static readonly DependencyProperty Ch2PeakFrequencyProperty =
            DependencyProperty.Register("Ch2PeakFrequency", typeof(double), typeof(FFTAnalyserScreen));

        public double Ch2PeakFrequency
        {
            get { return (double)GetValue(Ch2PeakFrequencyProperty); }
            set { SetValue(Ch2PeakFrequencyProperty, value); }
        }

        public static readonly DependencyProperty Ch1PeakdBVProperty =
            DependencyProperty.Register("Ch1PeakdBV", typeof(double), typeof(FFTAnalyserScreen));
        
        public double Ch1PeakdBV
        {
            get { return (double)GetValue(Ch1PeakdBVProperty); }
            set { SetValue(Ch1PeakdBVProperty, value); }
        }

        public static readonly DependencyProperty Ch2PeakdBVProperty =
            DependencyProperty.Register("Ch2PeakdBV", typeof(double), typeof(FFTAnalyserScreen));

        public double Ch2PeakdBV
        {
            get { return (double)GetValue(Ch2PeakdBVProperty); }
            set { SetValue(Ch2PeakdBVProperty, value); }
        }

        public Color BackGroundColour { get; set; }
        public Color ScaleColour { get; set; }
        public Color Ch1Colour { get; set; }
        public Color Ch2Colour { get; set; }
        public Color PeakColour { get; set; }
        public Color TriggerPositionColour { get; set; }
        public Color TriggerLevelColour { get; set; }
        /// <summary>
        /// Border in pixels left free on each side of the chart; a 640×480 bitmap with Padding 10
        /// gives a 620×460 chart area.
        /// </summary>
        public int Padding { get; set; }
        /// <summary>
        /// NumberOfRows also sets the vertical scale, since DrawWaveform treats settings.Div as the
        /// decibel step per row.
        /// </summary>
        public int NumberOfRows { get; set; }
        public int NumberOfColumns { get; set; }
        public int NumberOfMinorTicks { get; set; }

        /// <summary>
        /// These read the current bitmap, so ScreenBitmapSource must be set before any drawing or
        /// size query.
        /// </summary>
        public int ScreenWidth { get { return ScreenBitmapSource.PixelWidth; } }
        public int ScreenHeight { get { return ScreenBitmapSource.PixelHeight; } }
        public int ChartAreaWidth { get { return ScreenWidth - Padding * 2; } }
        public int ChartAreaHeight { get { return ScreenHeight - Padding * 2; } }
        
        public FFTAnalyserScreen()
        {
            BackGroundColour = Color.FromArgb(0xFF, 0x11, 0x11, 0x11);
            ScaleColour = Color.FromArgb(0xFF, 0x0f, 0x5c, 0xA0);
            Ch1Colour = Color.FromArgb(0xFF, 0xFF, 0xFF, 0x00);
            Ch2Colour = Color.FromArgb(0xFF, 0x00, 0xFF, 0xFF);
            PeakColour = Color.FromArgb(0xFF, 0xFF, 0x00, 0x00);
            TriggerPositionColour = Color.FromArgb(0xFF, 0x80, 0xff, 0x80);
            TriggerLevelColour = Color.FromArgb(0xFF, 0xFF, 0x00, 0xFF);
            Padding = 10; 
            NumberOfRows = 10;
            NumberOfColumns = 10;
            NumberOfMinorTicks = 5;
        }

        /// <summary>
        /// Every drawing method ends in AddDirtyRect on the back buffer, which WPF accepts only
        /// while the bitmap is locked; Unlock then presents the marked area.
        /// </summary>
        public void Lock()
        {
            ScreenBitmapSource.Lock();
        }

        public void Unlock()
        {
            ScreenBitmapSource.Unlock();
        }

        public WriteableBitmap CreateNewOscilloscopeBitmap(int width, int height, double dpi_x, double dpi_y)
        {
            // Pbgra32 stores 4 bytes per pixel in B, G, R, A order, the layout DrawPoint, Clear
            // and Fill write; alpha is written as 0xFF, so premultiplication changes nothing.
            ScreenBitmapSource = new WriteableBitmap(width, height, dpi_x, dpi_y, PixelFormats.Pbgra32, null);
            Lock();
            Clear(BackGroundColour);
            DrawGrid();
            Unlock();
            return ScreenBitmapSource;
        }

        public void DrawGrid()
        {
            // dx and dy are the spacing of major divisions, e.g. 620 / 10 = 62 px across and 460 /
            // 10 = 46 px down for a 640×480 bitmap.
            double dx = (double)ChartAreaWidth / NumberOfColumns;
            double dy = (double)ChartAreaHeight / NumberOfRows;

            //縦軸グリッド点を描画
            for (int x = 0; x < NumberOfColumns + 1 + NumberOfColumns * (NumberOfMinorTicks - 1); x++)
            {
                // Positions are truncated to whole pixels and lines stop one pixel inside the
                // padding; a position past the bitmap edge is dropped by DrawLine's bounds check.
                int posx = (int)(Padding + x * dx);
                DrawLine(posx , Padding + 1, posx, ScreenHeight - Padding - 1, ScaleColour);
            }
            //横軸グリッド点を描画
            for (int y = 0; y < NumberOfRows + 1 + NumberOfRows * (NumberOfMinorTicks - 1); y++)
            {
                int posy = (int)(Padding + y * dy);
                DrawLine(Padding + 1, posy, ScreenWidth - Padding - 1, posy, ScaleColour);
            }
        }

        public void DrawWaveform(double[] waveformCh1, double[] waveformCh2, FFTAnalyserSettings settings)
        {
            // Span hertz spread over ChartAreaWidth pixels, and Div × NumberOfRows decibels over
            // ChartAreaHeight pixels.
            double hertzPerPixel = settings.Span / ChartAreaWidth;                                          //[Hz/px]
            double dBVPerPixel = (double)settings.Div * NumberOfRows / ChartAreaHeight;                     //[dBV/px]
            
            Func<double, double, Point> coordinateTransformation = (x, y) =>                                //スクリーン座標変換関数
            {
                var retval = new Point();
                // Centre lands at the middle of the whole bitmap and Ref on the top edge of the
                // chart, lower levels further down; Ref 0, Div 10, ten rows and a 460 px chart
                // give 0.217 dB/px, so −50 dBV maps to Y = 230 + 10 = 240.
                retval.X = (x - settings.Centre) / hertzPerPixel + ScreenWidth / 2;
                retval.Y = (settings.Ref - y) / dBVPerPixel + Padding;
                return retval;
            };

            Func<double, int, int> FreqToAryIndex = (f, maxindex) =>                                       //Hz値から、対象波形配列のインデックスを算出する
            {
                // Hertz to bin is f / Operatingfrequency × NumberOfSamples, truncated and clamped
                // to [1, maxindex] so bin 0 is never chosen; 1000 Hz at 48000 with 1024 samples
                // gives 21.
                f /= settings.Operatingfrequency;
                f *= settings.NumberOfSamples;
                int index = (int)(f);
                if(index < 1)
                {
                    index = 1;
                }
                else if( index >= maxindex)
                {
                    index = maxindex;
                }
                return index;
            };

            //ピーク描画処理
            Action<Channel, double[], Color> DrawPeak = (ch, ary, colour) =>
                {
                    // The search covers the displayed span within bins 1 … ary.Length / 2; end is
                    // exclusive below, and if start and end coincide bin start is taken.
                    int start = FreqToAryIndex(settings.Centre - settings.Span / 2.0, ary.Length / 2);
                    int end = FreqToAryIndex(settings.Centre + settings.Span / 2.0, ary.Length / 2);

                    //ピークを見つける                    
                    int maxIndex = start;
                    // Strict < keeps the lowest bin among equal maxima.
                    for (int i = maxIndex + 1; i < end; i++)
                    {
                        if (ary[maxIndex] < ary[i])
                        {
                            maxIndex = i;
                        }
                    }

                    //数値へ変換                    
                    double peakFreq = settings.Operatingfrequency * maxIndex / settings.NumberOfSamples;    //[Hz]
                    // The reading is the bin's own frequency, so resolution is one bin: bin 21 at
                    // 48000 with 1024 samples reads 984.375 Hz. A zero magnitude gives −Infinity
                    // dBV.
                    double peakdBV = 20 * Math.Log10(ary[maxIndex]);                                        //[dBV]

                    //ピークを描画する
                    Point pos = coordinateTransformation(peakFreq, peakdBV);
                    // The marker is a vertical line from the peak down to the chart's bottom edge
                    // plus a filled 9×9 pixel square centred on the peak, offsets −4 to +4
                    // inclusive.
                    DrawLine((int)pos.X, (int)pos.Y, (int)pos.X, ScreenHeight - Padding, colour);
                    for (int i = (int)pos.X - 4; i <= (int)pos.X + 4; i++)
                    {
                        DrawLine(i, (int)pos.Y - 4, i, (int)pos.Y + 4, colour);
                    }
                    
                    // Only CH1 and CH2 update the bound readings; another Channel value draws the
                    // marker but stores nothing.
                    if(ch == Channel.CH1)
                    {
                        Ch1PeakFrequency = peakFreq;
                        Ch1PeakdBV = peakdBV;
                    }
                    else if(ch == Channel.CH2)
                    {
                        Ch2PeakFrequency = peakFreq;
                        Ch2PeakdBV = peakdBV;
                    }
                };

            //描画処理
            Action<double[], Color> DrawData = (ary, colour) =>
                {
                    double oldFreq, oldValue;
                    double freq = 0;
                    // The first segment starts at the bin 0 point (0 Hz), then segments join bins
                    // i−1 and i up to, but not including, bin ary.Length / 2.
                    double value = 20 * Math.Log10(ary[0]);                

                    for (int i = 1; i < ary.Length / 2; i++)                                                        //周波数0Hzは表示しない
                    {
                        oldFreq = freq;
                        oldValue = value;
                        // Bin i sits at i × Operatingfrequency / NumberOfSamples hertz; points
                        // outside the span still go to DrawLine, which keeps only segments with an
                        // endpoint on the bitmap.
                        freq = settings.Operatingfrequency * i / settings.NumberOfSamples;                          //周波数変換
                        value = 20 * Math.Log10(ary[i]);                                                            //dBV変換

                        Point lhs = coordinateTransformation(oldFreq, oldValue);
                        Point rhs = coordinateTransformation(freq, value);
                        DrawLine((int)lhs.X, (int)lhs.Y, (int)rhs.X, (int)rhs.Y, colour);
                    }
                };

            //新しい波形の描画
            if (settings.ShowPeakMarker)
            {
                // Markers are drawn first and CH1 last, so where they overlap the CH1 trace covers
                // CH2 and both cover the markers.
                DrawPeak(Channel.CH1, waveformCh1, PeakColour);
                DrawPeak(Channel.CH2, waveformCh2, PeakColour);
            }
            DrawData(waveformCh2, Ch2Colour);
            DrawData(waveformCh1, Ch1Colour);
        }

        //1ドットの描画
        public unsafe void DrawPoint(int x, int y, Color colour)
        {
            // Off-bitmap points are ignored, which is what clips lines and traces at the bitmap
            // edge.
            if (x < 0 || y < 0 || x > ScreenWidth - 1 || y > ScreenHeight - 1)
            {
                return;
            }
            // Byte offset is 4 × (row × PixelWidth + column), treating rows as packed with no
            // padding between them.
            byte* pixel = (byte*)ScreenBitmapSource.BackBuffer + 4 * (ScreenBitmapSource.PixelWidth * y + x);

            *pixel++ = colour.B;
            *pixel++ = colour.G;
            *pixel++ = colour.R;
            *pixel++ = 0xFF;

            // Each point adds its own 1×1 dirty rectangle, so a long line adds one per pixel.
            ScreenBitmapSource.AddDirtyRect(new Int32Rect(x, y, 1, 1));
        }

        //画面に直線を描く(ブレンズナムアルゴリズム)
        public void DrawLine(int x0, int y0, int x1, int y1, Color colour)
        {
            // A line is skipped only when both endpoints are off the bitmap; otherwise every point
            // is produced and DrawPoint drops the ones outside.
            if (x0 < 0 || y0 < 0 || x0 > ScreenWidth - 1 || y0 > ScreenHeight - 1)
            {
                if (x1 < 0 || y1 < 0 || x1 > ScreenWidth - 1 || y1 > ScreenHeight - 1)
                {
                    return;
                }
            }

            int dx, dy;
            int xIcr, yIcr;
            int error, step;

            dx = (x1 > x0) ? x1 - x0 : x0 - x1;
            dy = (y1 > y0) ? y1 - y0 : y0 - y1;
            xIcr = (x1 > x0) ? 1 : -1;
            yIcr = (y1 > y0) ? 1 : -1;

            // dx == dy falls to the vertical branch, where a zero-length line plots its single
            // point; both endpoints are plotted because the loops run from step 0 to dx or dy
            // inclusive.
            if (dx > dy)    //水平線に近い場合
            {
                // error starts at −dx and gains 2·dy per step; on reaching 0 the minor axis moves
                // and 2·dx is taken off, so (0,0) to (4,2) plots (0,0), (1,1), (2,1), (3,2),
                // (4,2).
                error = -dx;
                for (step = 0; step <= dx; step++)
                {
                    this.DrawPoint(x0, y0, colour);
                    x0 += xIcr;
                    error += 2 * dy;
                    if (error >= 0)
                    {
                        y0 += yIcr;
                        error -= 2 * dx;
                    }
                }
            }
            else            //垂直線に近い場合
            {
                error = -dy;
                for (step = 0; step <= dy; step++)
                {
                    this.DrawPoint(x0, y0, colour);
                    y0 += yIcr;
                    error += 2 * dx;
                    if (error >= 0)
                    {
                        x0 += xIcr;
                        error -= 2 * dy;
                    }
                }
            }
        }

        //クリア
        public unsafe void Clear(Color colour)
        {
            byte* pixel = (byte*)ScreenBitmapSource.BackBuffer;
            // Each iteration writes the 4 bytes of one pixel.
            int pixelCount = ScreenBitmapSource.PixelWidth * ScreenBitmapSource.PixelHeight;

            for (int i = 0; i < pixelCount; i++)
            {
                *pixel++ = colour.B;
                *pixel++ = colour.G;
                *pixel++ = colour.R;
                *pixel++ = 0xFF;
            }
            // One dirty rectangle covers the whole bitmap.
            ScreenBitmapSource.AddDirtyRect(new Int32Rect(0, 0, ScreenBitmapSource.PixelWidth, ScreenBitmapSource.PixelHeight));
        }

        //設定色でクリア
        public void Clear()
        {
            Clear(BackGroundColour);
        }

        //アルファブレンドで塗りつぶし
        public unsafe void Fill(Color colour)
        {
            byte* pixel = (byte*)ScreenBitmapSource.BackBuffer;
            int pixelCount = ScreenBitmapSource.PixelWidth * ScreenBitmapSource.PixelHeight;

            // Each channel moves toward the fill colour by A/256 of the difference: old 0, colour
            // 255, A 128 gives 127; old 200, colour 0, A 128 gives 100, the shift rounding the
            // negative product down. A = 255 still stops one short (0 becomes 254), and alpha is
            // set back to 0xFF.
            for (int i = 0; i < pixelCount; i++)
            {
                *pixel = (byte)(((colour.B - *pixel) * colour.A >> 8) + *pixel);
                pixel++;
                *pixel = (byte)(((colour.G - *pixel) * colour.A >> 8) + *pixel);
                pixel++;
                *pixel = (byte)(((colour.R - *pixel) * colour.A >> 8) + *pixel);
                pixel++;
                *pixel++ = 0xff;
            }
            ScreenBitmapSource.AddDirtyRect(new Int32Rect(0, 0, ScreenBitmapSource.PixelWidth, ScreenBitmapSource.PixelHeight));
        }
    }
    
}
