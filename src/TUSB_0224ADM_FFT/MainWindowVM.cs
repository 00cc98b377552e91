/*
 * View model that drives a capture loop between the ADM device and the FFT screen.
 * StartStopCommand connects the device, subscribes a wave handler and fires the first software
 * trigger; the handler stops the device, reads both channels, converts them to voltages, windows
 * them and computes FFTs off the UI thread, then posts the drawing and the next Start and trigger
 * to the Dispatcher. m_adm is the shared state: null means stopped, and both the handler and its
 * posted action compare against it so a stop or restart in between ends that cycle. A timer
 * updates DateTimeNow every 250 ms.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Threading;
using System.Windows.Threading;


namespace TUSB_0224ADM_FFT
{
    class MainWindowVM : DependencyObject
    {
        /// <summary>
        /// Minimal ICommand wrapping a delegate; with no canExecute predicate it always reports
        /// executable.
        /// </summary>
        class SimpleCommand : ICommand
        {
            private Action<object> m_action;
            private Func<object, bool> m_canExecute;

            public SimpleCommand(Action<object> action)
            {
                m_action = action;
            }

            public SimpleCommand(Action<object> action, Func<object, bool> canExecute)
            {
                m_action = action;
                m_canExecute = canExecute;
            }

            public bool CanExecute(object parameter)
            {
                return m_canExecute == null || m_canExecute(parameter);
            }

            /// <summary>
            /// Forwarded to CommandManager.RequerySuggested, so WPF re-queries CanExecute on its
            /// own input events instead of this class raising the event.
            /// </summary>
            public event EventHandler CanExecuteChanged
            {
                add { CommandManager.RequerySuggested += value; }
                remove { CommandManager.RequerySuggested -= value; }
            }

            public void Execute(object parameter)
            {
                if (m_action != null) m_action(parameter);
            }
        }
        #region Dependency Properties

        public ICommand StartStopCommand { get; private set; }
        public ICommand SaveCommand { get; private set; }
        public ICommand ImageScreenGridSizeChangedCommand { get; private set; }
        public ICommand ZoomToFitCommand { get; private set; }
        public ICommand WindowClosingCommand { get; private set; }

        public ICommand ButtonsKeyDownCommand { get; private set; }

        public FFTAnalyserSettings FFTSettings { get; set; }
        public FFTAnalyserScreen FFTScreen { get; set; }

        public DateTime DateTimeNow
        {
            get { return (DateTime)GetValue(DateTimeNowProperty); }
            set { SetValue(DateTimeNowProperty, value); }
        }

        public static readonly DependencyProperty DateTimeNowProperty =
            DependencyProperty.Register("DateTimeNow", typeof(DateTime), typeof(MainWindowVM));
        #endregion

        /// <summary>
        /// Runs on the UI dispatcher and only refreshes DateTimeNow.
        /// </summary>
        DispatcherTimer m_timer;

        /// <summary>
        /// Current device; null while stopped. Set and cleared only on the UI thread by
        /// StartStopCommand.
        /// </summary>
        ADM m_adm;


        public MainWindowVM()
        {
            #region initialize objects. 

            //初期化.
            FFTSettings = new FFTAnalyserSettings();
            FFTScreen = new FFTAnalyserScreen();
            // Subscribed to WaveArrived; called once per completed capture.
            Action<object> adcResultArrived = (sender) =>
            {
                // A local copy, because Start/Stop on the UI thread may clear m_adm at any moment.
                ADM adm = m_adm;
                if (adm == null)
                {
                    return;
                }

                // Stopped before reading so the buffers are not refilled while both channels are
                // fetched.
                adm.Stop();
                int[] waveform1 = adm.GetWave(Channel.CH1);
                int[] waveform2 = adm.GetWave(Channel.CH2);

                // A null waveform from either channel returns before the redraw and restart, so
                // this cycle posts nothing.
                if (waveform1 == null)
                {
                    return;
                }

                if (waveform2 == null)
                {
                    return;
                }

                //データのFFT変換.
                double[] fftResult1 = ExtensionFunction.FFT(
                                                            adm.CodeToVoltage(waveform1, Channel.CH1).ApplyWindowFunction(
                                                                                                                            adm.Settings.WindowFunction),
                                                            adm.Settings.CycleLength_ExponentOf2);
                // Window and length come from adm.Settings, the settings the capture was made
                // with. A UI change in the meantime cannot mismatch the data length.
                double[] fftResult2 = ExtensionFunction.FFT(
                                                            adm.CodeToVoltage(waveform2, Channel.CH2).ApplyWindowFunction(
                                                                                                                            adm.Settings.WindowFunction),
                                                            adm.Settings.CycleLength_ExponentOf2);
                // Drawing and the next capture run on the UI thread because FFTScreen and
                // FFTSettings are dependency objects.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Checked again because Start/Stop may have disconnected, or replaced, m_adm
                    // before this posted action runs.
                    if (m_adm != adm)
                    {
                        return;
                    }

                    FFTScreen.Lock();
                    FFTScreen.Clear();
                    FFTScreen.DrawGrid();
                    FFTScreen.DrawWaveform(fftResult1, fftResult2, FFTSettings);
                    FFTScreen.Unlock();
                    // Settings are rebuilt here, so UI edits made during the previous capture
                    // apply to the next one before Start and the trigger continue the loop.
                    m_adm.Settings = FFTSettings.CreateADMSettings();
                    m_adm.Start();
                    m_adm.SoftwareTrigger();


                }));

            };
            #endregion

            #region Commands

            // Toggles on m_adm: null connects and starts, non-null disconnects and clears it.
            this.StartStopCommand = new SimpleCommand(
                (e) =>
                {
                    try
                    {
                        if (m_adm == null)
                        {
                            FFTScreen.Lock();
                            FFTScreen.Clear();
                            FFTScreen.DrawGrid();
                            FFTScreen.Unlock();
                            m_adm= new ADM();
                            // Settings are assigned before Connect, and the handler is subscribed
                            // before Start, so the first capture's arrival is handled.
                            m_adm.Settings = FFTSettings.CreateADMSettings();
                            m_adm.Connect();
                            FFTSettings.SNEditEnable = false;

                           
                            m_adm.WaveArrived += adcResultArrived;
                            m_adm.Start();
                            m_adm.SoftwareTrigger();
                        }
                        else
                        {
                            m_adm.DisConnect();
                            FFTSettings.SNEditEnable = true;

                            m_adm = null;
                        }
                    }
                    catch (System.DllNotFoundException)
                    {
                        // Only the DLL failure path clears m_adm without calling DisConnect.
                        m_adm = null;

                        MessageBox.Show("ドライバが正しくインストールされていない可能性があります．ドライバの正しいインストール方法については取扱説明書またはドライバインストール説明書を参照ください．",
                                    "動作に必要なDLLのリンクに失敗しました．",
                                    MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                    catch
                    {
                        // Any other failure disconnects a partly set-up device and re-enables
                        // serial number editing before reporting it.
                        if (m_adm != null)
                        {
                            m_adm.DisConnect();
                            FFTSettings.SNEditEnable = true;
                        }
                        m_adm = null;

                        MessageBox.Show("デバイスが接続されていないかドライバが正しくインストールされていない可能性があります．",
                                    "デバイスが見つかりません．",
                                    MessageBoxButton.OK, MessageBoxImage.Hand);

                        return;
                    }
                });

            SaveCommand = new SimpleCommand(
                (e) =>
                {
                    return;
                });

            this.ImageScreenGridSizeChangedCommand = new SimpleCommand(
                (e) =>
                {
                    // Expects the SizeChanged event args as the parameter; the new size and the
                    // window DPI size a new bitmap.
                    SizeChangedEventArgs args = e as SizeChangedEventArgs;

                    Point dpiScale = GetMainWindowDPI();

                    FFTScreen.CreateNewOscilloscopeBitmap((int)args.NewSize.Width, (int)args.NewSize.Height, dpiScale.X, dpiScale.Y);
                },
                (e) =>
                {
                    return true;
                }
            );

            this.ZoomToFitCommand = new SimpleCommand(
                (e) =>
                {
                    // Shows 0 to half the operating frequency: for 200,000 Hz, Centre becomes
                    // 50,000 and Span 100,000.
                    FFTSettings.Centre = FFTSettings.Operatingfrequency / 4;
                    FFTSettings.Span = FFTSettings.Operatingfrequency / 2;
                }
            );

            this.WindowClosingCommand = new SimpleCommand(
                (e) =>
                {
                    // With m_adm set, StartStopCommand takes its disconnect branch; CanExecute
                    // reports false when nothing is connected.
                    this.StartStopCommand.Execute(null);
                },
                (e) =>
                {
                    return m_adm != null;
                }
            );

            this.ButtonsKeyDownCommand = new SimpleCommand(
                (e) =>
                {
                    // Same gate as WindowClosingCommand: a key press only stops a running capture.
                    this.StartStopCommand.Execute(null);
                },
                (e) =>
                {
                    return m_adm != null;
                }
            );

            #endregion

            #region Timer

            m_timer = new DispatcherTimer();
            // TimeSpan ticks are 100 ns, so 2,500,000 ticks is 250 ms.
            m_timer.Interval = new TimeSpan(2500000); //250ms
            m_timer.Tick += (sender, e) =>
            {
                this.DateTimeNow = System.DateTime.Now;
            };

            #endregion

            m_timer.Start();
        }
        /// <summary>
        /// Returns 96 DPI scaled by the main window's device transform, or plain 96 when the window
        /// has no presentation source yet.
        /// </summary>
        private Point GetMainWindowDPI()
        {
            Point dpiScale = new Point(96, 96);
            PresentationSource source = PresentationSource.FromVisual(Application.Current.MainWindow);
            if (null != source && null != source.CompositionTarget)
            {
                dpiScale.X *= source.CompositionTarget.TransformToDevice.M11;
                dpiScale.Y *= source.CompositionTarget.TransformToDevice.M22;
            }
            return dpiScale;
        }
    }
}
