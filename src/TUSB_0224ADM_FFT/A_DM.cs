/*
 * Runs acquisition on a two-channel sampling device through the static driver wrapper and hands
 * out fixed-size sample blocks. Connect applies the serial number and input selections from
 * Settings. Start reconfigures the device and starts sampling, then launches a task that sleeps 10
 * ms per pass and reads both channels into two locked lists. Once a WaveArrived handler exists and
 * both lists hold Settings.CycleLength samples, the task ends and raises WaveArrived once, and
 * callers take blocks with GetWave. RequestToReloadSettings makes the running task redo the setup,
 * and Stop cancels the task and waits for it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;


namespace TUSB_0224ADM_FFT {
    internal class ADM {

        /// <summary>
        /// 0x02000000 = 33,554,432 ints, about 128 MiB for the single read array. This is also the
        /// length offered to each Smpl_Data call.
        /// </summary>
        private const int BUFF_SIZE = 0x02000000;
        /// <summary>
        /// Stays at this default until Connect copies Settings.SerialNumber. Every driver call,
        /// including those in Start and Stop, targets this value.
        /// </summary>
        private string _serialNumber = "0001";

        /// <summary>
        /// Indexed by InputSelect cast to byte, so a selection outside 0..9 throws
        /// IndexOutOfRangeException. Entries 0–4 use DC coupling, and 5–9 repeat the same
        /// attenuation/gain pairs with AC coupling.
        /// </summary>
        private InputSets[] iset = new InputSets[10]{
            new InputSets( CoupleSel.DC ,AttSel.Att20dB ,GainSel.Gain1),
            new InputSets( CoupleSel.DC ,AttSel.Att20dB ,GainSel.Gain3),
            new InputSets( CoupleSel.DC ,AttSel.Att0dB  ,GainSel.Gain1),
            new InputSets( CoupleSel.DC ,AttSel.Att0dB  ,GainSel.Gain3),
            new InputSets( CoupleSel.DC ,AttSel.Att0dB  ,GainSel.Gain10),
            new InputSets( CoupleSel.AC ,AttSel.Att20dB ,GainSel.Gain1),
            new InputSets( CoupleSel.AC ,AttSel.Att20dB ,GainSel.Gain3),
            new InputSets( CoupleSel.AC ,AttSel.Att0dB  ,GainSel.Gain1),
            new InputSets( CoupleSel.AC ,AttSel.Att0dB  ,GainSel.Gain3),
            new InputSets( CoupleSel.AC ,AttSel.Att0dB  ,GainSel.Gain10)
        };

        /// <summary>
        /// Sample queues: the polling task appends, GetWave takes from the front, and Start and the
        /// reload path clear them. Each list serves as its own lock for all of these.
        /// </summary>
        private List<int> _ch1Buff;
        private List<int> _ch2Buff;
        /// <summary>
        /// True from Start until the polling task ends by completion, exception or cancellation;
        /// Stop waits on it.
        /// </summary>
        private bool _running;
        private CancellationTokenSource _cts;
        /// <summary>
        /// Shared by the CH1 and CH2 reads; after each call only the first readsize entries are
        /// copied out.
        /// </summary>
        private int[] _readBuff;


        public ADMSettings Settings { get; set; }


        /// <summary>
        /// Raised once per Start from the polling task, with this ADM as argument. Polling
        /// continues while no handler is attached.
        /// </summary>
        public event Action<object> WaveArrived;


        public ADM() {
            _ch1Buff = new List<int>();
            _ch2Buff = new List<int>();
            _readBuff = new int[BUFF_SIZE];
        }


        /// <summary>
        /// Selections last sent to the hardware. Ad_Input is only reissued when Settings differ
        /// from these.
        /// </summary>
        private InputSelect CurrentInputSelCh1;
        private InputSelect CurrentInputSelCh2;

        public void Connect() {
            try {
                _serialNumber = Settings.SerialNumber;
                TUSB0224ADMDriver.Connect(_serialNumber   );
                TUSB0224ADMDriver.Ad_Input(_serialNumber,0,iset[(byte)Settings.InputSelCh1].att , iset[(byte)Settings.InputSelCh1].couple , iset[(byte)Settings.InputSelCh1].gain);
                TUSB0224ADMDriver.Ad_Input(_serialNumber,1,iset[(byte)Settings.InputSelCh2].att , iset[(byte)Settings.InputSelCh2].couple , iset[(byte)Settings.InputSelCh2].gain);
                CurrentInputSelCh1 = Settings.InputSelCh1;
                CurrentInputSelCh2 = Settings.InputSelCh2;
            }
            catch (DllNotFoundException) {
                throw;
            }
        }



        /// <summary>
        /// Set from the caller's thread; the polling task checks and clears it at the top of its
        /// next pass.
        /// </summary>
        private bool _requestToReloadSettings = false;
        public void RequestToReloadSettings() {
            _requestToReloadSettings = true;
        }

        public void Start() {
            if (this.Settings == null) {
                throw new ArgumentNullException("プロパティADM::Settingsがnullです．ADM::Start()は内部でADM::Settingsを参照します．");
            }

            _requestToReloadSettings = false;

            TUSB0224ADMDriver.Smpl_Stop(_serialNumber);
            lock (_ch1Buff) _ch1Buff.Clear();
            lock (_ch2Buff) _ch2Buff.Clear();

            TUSB0224ADMDriver.Ad_IntClock(_serialNumber,
                                        Settings.ClockSource,
                                        Settings.ClockDivisionRatio,
                                        Settings.Filter);

            if (CurrentInputSelCh1 != Settings.InputSelCh1) {
                TUSB0224ADMDriver.Ad_Input(_serialNumber,0, iset[(byte)Settings.InputSelCh1].att, iset[(byte)Settings.InputSelCh1].couple, iset[(byte)Settings.InputSelCh1].gain);
                CurrentInputSelCh1 = Settings.InputSelCh1;
            }
            if (CurrentInputSelCh2 != Settings.InputSelCh2) {
                TUSB0224ADMDriver.Ad_Input(_serialNumber,1, iset[(byte)Settings.InputSelCh2].att, iset[(byte)Settings.InputSelCh2].couple, iset[(byte)Settings.InputSelCh2].gain);
                CurrentInputSelCh2 = Settings.InputSelCh2;
            }

            TUSB0224ADMDriver.Smpl_TrgLevel(_serialNumber,
                                        Settings.Triggermode,
                                        Settings.TriggerInSel,
                                        Settings.TrgLevel1,
                                        Settings.TrgLevel2);
            TUSB0224ADMDriver.Smpl_Start(_serialNumber,
                                        Settings.PretriggerLength,
                                        Settings.SampleChannel);

            if (_cts != null) {
                _cts.Dispose();
            }

            _cts = new CancellationTokenSource();

            var ctoken = _cts.Token;


            // Set before the task is queued, so a Stop right after Start still waits for the run.
            _running = true;

            Task.Factory.StartNew(() => {
                uint readsize = BUFF_SIZE;
                try {
                    // Exits only when a handler exists and both queues hold CycleLength samples.
                    // For example, with CycleLength 4096 and 1000 samples per channel per pass,
                    // the loop exits after the fifth pass with 5000 samples in each queue.
                    do {
                        ctoken.ThrowIfCancellationRequested();

                        // Repeats Start's stop, clear and setup sequence with the Settings current
                        // at this moment, without ending the task.
                        if (_requestToReloadSettings) {
                            _requestToReloadSettings = false;

                            TUSB0224ADMDriver.Smpl_Stop(_serialNumber);
                            lock (_ch1Buff) _ch1Buff.Clear();
                            lock (_ch2Buff) _ch2Buff.Clear();

                            TUSB0224ADMDriver.Ad_IntClock(_serialNumber,
                                                        Settings.ClockSource,
                                                        Settings.ClockDivisionRatio,
                                                        Settings.Filter);

                            if (CurrentInputSelCh1 != Settings.InputSelCh1) {
                                TUSB0224ADMDriver.Ad_Input(_serialNumber, 0, iset[(byte)Settings.InputSelCh1].att, iset[(byte)Settings.InputSelCh1].couple, iset[(byte)Settings.InputSelCh1].gain);
                                CurrentInputSelCh1 = Settings.InputSelCh1;
                            }
                            if (CurrentInputSelCh2 != Settings.InputSelCh2) {
                                TUSB0224ADMDriver.Ad_Input(_serialNumber, 1, iset[(byte)Settings.InputSelCh2].att, iset[(byte)Settings.InputSelCh2].couple, iset[(byte)Settings.InputSelCh2].gain);
                                CurrentInputSelCh2 = Settings.InputSelCh2;
                            }

                            TUSB0224ADMDriver.Smpl_TrgLevel(_serialNumber,
                                                       Settings.Triggermode,
                                                       Settings.TriggerInSel,
                                                       Settings.TrgLevel1,
                                                       Settings.TrgLevel2);
                            TUSB0224ADMDriver.Smpl_Start(_serialNumber,
                                                        Settings.PretriggerLength,
                                                        Settings.SampleChannel);
                        }

                        Thread.Sleep(10);

                        // The value left after the call is used as the sample count, so it is
                        // reset to full capacity before every read. Otherwise the next read would
                        // offer only the previous count.
                        readsize = BUFF_SIZE;
                        TUSB0224ADMDriver.Smpl_Data(_serialNumber, Channel.CH1, _readBuff, ref readsize);
                        if (readsize > 0) {
                            lock (_ch1Buff) {
                                for (int i = 0; i < readsize; i++) {
                                    _ch1Buff.Add(_readBuff[i]);
                                }
                            }
                        }
                        readsize = BUFF_SIZE;
                        TUSB0224ADMDriver.Smpl_Data(_serialNumber, Channel.CH2, _readBuff, ref readsize);
                        if (readsize > 0) {
                            lock (_ch2Buff) {
                                for (int i = 0; i < readsize; i++) {
                                    _ch2Buff.Add(_readBuff[i]);
                                }
                            }
                        }


                    } while ((WaveArrived == null) || (_ch1Buff.Count < Settings.CycleLength) || (_ch2Buff.Count < Settings.CycleLength));

                    // Cleared before raising the event: the handler runs on this task, so a Stop
                    // called from inside it would otherwise wait for a flag only this same thread
                    // can clear.
                    _running = false;
                    WaveArrived(this);
                }
                catch {
                    _running = false;
                }
            });
        }

        /// <summary>
        /// Waits in 33 ms steps for the task to clear _running, then stops sampling on the device.
        /// </summary>
        public void Stop() {
            if (!_running)
                return;

            if (_cts != null)
                _cts.Cancel();

            while (_running) {
                Thread.Sleep(33);
            }

            // The wrapper reports every nonzero status as ArgumentException, so device errors from
            // Smpl_Stop are dropped here.
            try {
                TUSB0224ADMDriver.Smpl_Stop(_serialNumber);
            }
            catch (System.IO.IOException) {

            }
            catch (System.ArgumentException) {

            }
        }

        public void SoftwareTrigger() {
            TUSB0224ADMDriver.Smpl_SoftTrigger(_serialNumber);
        }

        public void DisConnect() {
            Stop();

            try {
                TUSB0224ADMDriver.DisConnect(_serialNumber);
            }
            catch {

            }
        }

        /// <summary>
        /// Returns null if fewer than CycleLength samples are queued, or if ch is neither CH1 nor
        /// CH2. For example, CycleLength 4096 with 5000 queued returns the oldest 4096 and leaves
        /// 904.
        /// </summary>
        public int[] GetWave(Channel ch) {
            var csize = Settings.CycleLength;
            int[] ret = null;


            if (ch == Channel.CH1) {
                // The count is checked under the lock, so a Clear cannot come between.
                lock (_ch1Buff) {
                    if (csize > _ch1Buff.Count) {
                        ret = null;
                    }
                    else {
                        ret = _ch1Buff.GetRange(0, csize).ToArray();
                        _ch1Buff.RemoveRange(0, csize);
                    }
                }
            }
            else if (ch == Channel.CH2) {
                lock (_ch2Buff) {
                    if (csize > _ch2Buff.Count) {
                        ret = null;
                    }
                    else {
                        ret = _ch2Buff.GetRange(0, csize).ToArray();
                        _ch2Buff.RemoveRange(0, csize);
                    }
                }
            }

            return ret;
        }


        /// <summary>
        /// Uses the channel's selection in Settings at call time, and any ch other than CH1 uses
        /// CH2's selection. For example, code 2^23 = 8,388,608 gives 1.25; with Att20dB and Gain3
        /// it gives 1.25 × 10 / 3 ≈ 4.1667.
        /// </summary>
        public double CodeToVoltage(int code, Channel ch) {
            var att = ch == Channel.CH1 ? iset[(byte)Settings.InputSelCh1].att : iset[(byte)Settings.InputSelCh2].att;
            var gain = ch == Channel.CH1 ? iset[(byte)Settings.InputSelCh1].gain : iset[(byte)Settings.InputSelCh2].gain;

            var ret = (code) * (1.25 / Math.Pow(2, 23));
            if (att == AttSel.Att20dB) {
                ret *= 10;
            }
            switch (gain) {
                case GainSel.Gain1:
                    break;
                case GainSel.Gain3:
                    ret /= 3.0;
                    break;
                case GainSel.Gain10:
                    ret /= 10.0;
                    break;
                default:
                    break;
            }

            return ret;
        }
        public double[] CodeToVoltage(int[] codes, Channel ch) {
            var res = new double[codes.Length];

            for (int i = 0; i < codes.Length; i++) {
                res[i] = CodeToVoltage(codes[i], ch);
            }

            return res;
        }

        /// <summary>
        /// index - PretriggerLength is computed in long, so indices before the pretrigger go
        /// negative instead of wrapping. With ratio 1 and pretrigger 1000, index 1200 gives 2 / 2e8
        /// × 200 = 2e-6, and index 0 gives -1e-5.
        /// </summary>
        public double IndexToTime(int index) {
            return ((Settings.ClockDivisionRatio + 1u) / 2e+008) * (index - Settings.PretriggerLength);
        }

    }


    internal struct InputSets{
        public InputSets(CoupleSel cp, AttSel at, GainSel ga) {
            couple = cp;
            att = at;
            gain = ga;
        }
        public CoupleSel couple { get; set; }
        public AttSel att { get; set; }
        public GainSel gain { get; set; }
    }

    /// <summary>
    /// Read by ADM at Connect, Start and reload. CycleLength sets the block size for WaveArrived
    /// and GetWave, and the conversion methods read the input selections, ClockDivisionRatio and
    /// PretriggerLength at call time.
    /// </summary>
    public class ADMSettings {
        public string SerialNumber { get; set; }
        public int CycleLength { get; set; }
        public int CycleLength_ExponentOf2 { get; set; }
        public uint PretriggerLength { get; set; }
        public Triggermode Triggermode { get; set; }
        public TriggerInSel TriggerInSel { get; set; }
        public OperationMode OperationMode { get; set; }
        public SampleChannel SampleChannel { get; set; }
        public ClockSource ClockSource { get; set; }
        public uint ClockDivisionRatio { get; set; }
        public FilterSel Filter { get; set; }
        public int TrgLevel1 { get; set; }
        public int TrgLevel2 { get; set; }
        public InputSelect InputSelCh1 { get; set; }
        public InputSelect InputSelCh2 { get; set; }
        public WindowFunction WindowFunction { get; set; }
    }

}
