/*
 * Holds the analyser's user-editable settings as WPF dependency properties and turns them into an
 * ADMSettings object for the capture device. The view model binds the UI to an instance and calls
 * CreateADMSettings before every capture, so edits made between captures apply to the next one.
 * Display values (Ref, Div, Centre, Span) are clamped by coerce callbacks that call the two
 * Constrain helpers. CreateADMSettings also clamps ClockDivisionRatio to a range chosen by
 * ClockSource and writes the clamped value back, so bound controls show it. Derived read-only
 * values (Operatingfrequency, NumberOfSamples) are computed on each read from the stored
 * properties.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace TUSB_0224ADM_FFT
{
    class FFTAnalyserSettings : DependencyObject
    {
        #region Dependency Properties definition

        /// <summary>
        /// Registered without metadata, so until the constructor runs it holds the enum default,
        /// RECT; CreateADMSettings copies it into the device settings.
        /// </summary>
        public static readonly DependencyProperty WindowFunctionProperty =
            DependencyProperty.Register("WindowFunction",
            typeof(WindowFunction),
            typeof(FFTAnalyserSettings));

        public WindowFunction WindowFunction
        {
            get { return (WindowFunction)GetValue(WindowFunctionProperty); }
            set { SetValue(WindowFunctionProperty, value); }
        }

        /// <summary>
        /// Cleared by the view model while a device is connected and set again on disconnect, so
        /// the UI can lock serial number editing during capture.
        /// </summary>
        public static readonly DependencyProperty SNEditEnableProperty =
            DependencyProperty.Register("SNEditEnable",
            typeof(bool),
            typeof(FFTAnalyserSettings));

        public bool SNEditEnable
        {
            get { return (bool)GetValue(SNEditEnableProperty); }
            set { SetValue(SNEditEnableProperty, value); }
        }

        /// <summary>
        /// Copied unchanged into ADMSettings; it is null until the constructor assigns it.
        /// </summary>
        public static readonly DependencyProperty SerialNumberProperty =
            DependencyProperty.Register("SerialNumber",
            typeof(string),
            typeof(FFTAnalyserSettings));

        public string SerialNumber
        {
            get { return (string)GetValue(SerialNumberProperty); }
            set { SetValue(SerialNumberProperty, value); }
        }

        /// <summary>
        /// Sample count as a power of two; NumberOfSamples and ADMSettings.CycleLength are both
        /// derived from it.
        /// </summary>
        public static readonly DependencyProperty NumberOfSamplesExponentOf2Property =
            DependencyProperty.Register("NumberOfSamplesExponentOf2",
            typeof(int),
            typeof(FFTAnalyserSettings));

        public int NumberOfSamplesExponentOf2
        {
            get{ return (int)GetValue(NumberOfSamplesExponentOf2Property); }
            set{ SetValue(NumberOfSamplesExponentOf2Property, value); }
        }

        public static readonly DependencyProperty InputSelectProperty =
            DependencyProperty.Register("InputSelect",
            typeof(InputSelect),
            typeof(FFTAnalyserSettings));

        public InputSelect InputSelect
        {
            get { return (InputSelect)GetValue(InputSelectProperty); }
            set { SetValue(InputSelectProperty, value); }
        }

        public static readonly DependencyProperty ClockSourceProperty =
            DependencyProperty.Register("ClockSource",
            typeof(ClockSource),
            typeof(FFTAnalyserSettings));

        public ClockSource ClockSource
        {
            get { return (ClockSource)GetValue(ClockSourceProperty); }
            set { SetValue(ClockSourceProperty, value); }
        }

        /// <summary>
        /// Not coerced here; CreateADMSettings clamps it per clock source and stores the clamped
        /// value back into this property.
        /// </summary>
        public static readonly DependencyProperty ClockDivisionRatioProperty =
            DependencyProperty.Register("ClockDivisionRatio",
            typeof(UInt32),
            typeof(FFTAnalyserSettings));

        public UInt32 ClockDivisionRatio
        {
            get{ return (UInt32)GetValue(ClockDivisionRatioProperty); }
            set{ SetValue(ClockDivisionRatioProperty, value); }
        }

        /// <summary>
        /// Coerced into -60..40, so for example a bound value of 55 is stored as 40; default 0.
        /// </summary>
        public static readonly DependencyProperty RefProperty =
            DependencyProperty.Register("Ref", 
            typeof(Int32), 
            typeof(FFTAnalyserSettings), 
            new PropertyMetadata(0, null, (target, value) => Constrain((int)value, -60, 40)));
        public Int32 Ref
        {
            get { return (Int32)GetValue(RefProperty); }
            set { SetValue(RefProperty, value);} 
        }

        /// <summary>
        /// Coerced into 1..40 with default 20, so a value of 0 is stored as 1.
        /// </summary>
        public static readonly DependencyProperty DivProperty =
            DependencyProperty.Register(
            "Div", 
            typeof(Int32),
            typeof(FFTAnalyserSettings), 
            new PropertyMetadata(20, null, (target, value) => Constrain((int)value, 1, 40)));
        public Int32 Div
        {
            get { return (Int32)GetValue(DivProperty); }
            set { SetValue(DivProperty, value);} 
        }

        /// <summary>
        /// Computed on each read as the clock source's number from ToNumber divided by
        /// ClockDivisionRatio + 1, so a ratio of 1 halves it.
        /// </summary>
        public double Operatingfrequency
        {
            get { return this.ClockSource.ToNumber() / (ClockDivisionRatio + 1);}
        }

        /// <summary>
        /// 2 raised to NumberOfSamplesExponentOf2, e.g. 12 gives 4096.
        /// </summary>
        public int NumberOfSamples
        {
            get { return (int)Math.Pow(2, NumberOfSamplesExponentOf2); }
        }


        /// <summary>
        /// Coerced into 10..20,000,000 with default 50,000; ZoomToFit in the view model writes it.
        /// </summary>
        public static readonly DependencyProperty CentreProperty =
            DependencyProperty.Register(
                "Centre",
                typeof(double), 
                typeof(FFTAnalyserSettings),
                new PropertyMetadata(50000.0,null,(target, value) => Constrain((double)value, 10.0, 20000000.0)));

        public double Centre
        {
            get
            {
                return (double)GetValue(CentreProperty);
            }
            set
            {
                SetValue(CentreProperty, value);
            }
        }

        /// <summary>
        /// Coerced into 10..40,000,000 with default 100,000.
        /// </summary>
        public static readonly DependencyProperty SpanProperty =
            DependencyProperty.Register(
                "Span",
                typeof(double),
                typeof(FFTAnalyserSettings),
                new PropertyMetadata(100000.0, null, (target, value) => Constrain((double)value, 10.0, 40000000.0)));

        public double Span
        {
            get
            {
                return (double)GetValue(SpanProperty);
            }
            set
            {
                SetValue(SpanProperty, value);
            }
        }


        /// <summary>
        /// Defaults to true through its metadata, unlike the properties registered without
        /// metadata.
        /// </summary>
        public static readonly DependencyProperty ShowPeakMarkerProperty =
            DependencyProperty.Register("ShowPeakMarker", typeof(bool), typeof(FFTAnalyserSettings), new PropertyMetadata(true));
        public bool ShowPeakMarker
        {
            get { return (bool)GetValue(ShowPeakMarkerProperty); }
            set { SetValue(ShowPeakMarkerProperty, value); }
        }

        #endregion

        #region Static method to constrain paramaters
        /// <summary>
        /// Clamps value into [min, max]; used only by the coerce callbacks above, which run on
        /// every SetValue.
        /// </summary>
        static int Constrain(int value, int min, int max)
        {
            if (value < min) return min;
            if (value > max) return max;
            return value;
        }

        static double Constrain(double value, double min, double max)
        {
            if (value < min) return min;
            if (value > max) return max;
            return value;
        }

        #endregion

        /// <summary>
        /// Sets the properties that have no metadata default; with exponent 12 a capture is 4096
        /// samples.
        /// </summary>
        public FFTAnalyserSettings()
        {
            this.WindowFunction = TUSB_0224ADM_FFT.WindowFunction.HAMMING;

            this.NumberOfSamplesExponentOf2 = 12;
            this.ClockSource = ClockSource.Clk400k;
            this.ClockDivisionRatio = 1;
            this.SerialNumber = "0001";
            this.SNEditEnable = true;
        }

        /// <summary>
        /// Builds a fresh ADMSettings from the current properties. It reads and may write
        /// dependency properties, so it must run on the thread that owns this object; the view
        /// model calls it from the UI thread or from a Dispatcher-posted action.
        /// </summary>
        public ADMSettings CreateADMSettings()
        {
            ADMSettings admSettings = new ADMSettings();

            //Clock設定
            UInt32[,] CLKSetting =   {   {1,162},     //Clk512k
                                    {0,162},     //Clk256k
                                    {0,162},     //Clk128k
                                    {0,162},     //Clk64k
                                    {1,127},     //Clk400k
                                    {0,127},     //Clk200k
                                    {0,127},     //Clk100k
                                    {0,127},     //Clk50k
                                    {1,111},     //Clk352_865k
                                    {0,111},     //Clk176_432k
                                    {0,111},     //Clk88_2162k
                                    {0,111},     //Clk44_1081k
                                    {1,121},     //Clk384k
                                    {0,121},     //Clk192k
                                    {0,121},     //Clk96k
                                    {0,121},     //Clk48k
                                   {0,256},     //ClkEx32
                                    {0,256},     //ClkEx64
                                    {0,256},     //ClkEx128
                                    {0,256}      //ClkEx256
                                };

            // Each row of CLKSetting holds the allowed min and max ratio and is indexed by the
            // ClockSource byte, so its row order must follow the enum order; e.g. Clk400k with a
            // ratio of 0 is raised to 1.
            if (ClockDivisionRatio < CLKSetting[(byte)ClockSource, 0])
            {
                ClockDivisionRatio = CLKSetting[(byte)ClockSource, 0];
            }

            // Same row's maximum: Clk400k with a ratio of 200 is lowered to 127.
            if (ClockDivisionRatio > CLKSetting[(byte)ClockSource, 1])
            {
                ClockDivisionRatio = CLKSetting[(byte)ClockSource, 1];
            }

            admSettings.SerialNumber = SerialNumber;

            //InputSel
            admSettings.InputSelCh1 = this.InputSelect;
            // Both channels share one input range selection.
            admSettings.InputSelCh2 = this.InputSelect;

            //OperatingMode
            admSettings.ClockSource = this.ClockSource;
            admSettings.ClockDivisionRatio = this.ClockDivisionRatio;
            // Matches NumberOfSamples, so CycleLength is 2^exponent and the exponent is passed
            // alongside for the FFT.
            admSettings.CycleLength = (int)System.Math.Pow(2, NumberOfSamplesExponentOf2);
            admSettings.CycleLength_ExponentOf2 = this.NumberOfSamplesExponentOf2;
            // Capture always runs in trigger mode fired by software, with no pretrigger, both
            // channels and filter FIL1; the view model issues the trigger after each Start.
            admSettings.PretriggerLength = 0;
            admSettings.Triggermode = Triggermode.Software;
            admSettings.TriggerInSel = TriggerInSel.Ch1;
            admSettings.OperationMode = OperationMode.Trigger;
            admSettings.SampleChannel = SampleChannel.Both;
            admSettings.Filter = FilterSel.FIL1;
            admSettings.TrgLevel1 = 0;
            admSettings.TrgLevel2 = 1000;

            // The view model windows each capture with this value read back from the device
            // settings, not from this object.
            admSettings.WindowFunction = this.WindowFunction;

            return admSettings;
        }

    }
}
