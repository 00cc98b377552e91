/*
 * These tests drive ADM through its acquisition life cycle and check the results: connecting by
 * serial number, starting, software-triggering, reading each channel's wave, converting codes to
 * volts and disconnecting. Each test builds its own ADM from DefaultSettings and changes only the
 * fields it tests. Connect comes before Start and SoftwareTrigger, and DisConnect runs in a
 * finally block so the unit is released even when an assertion fails.
 */
using System;
using System.Threading;
using Xunit;

namespace TUSB_0224ADM_FFT.Tests {
    /// <summary>
    /// Drives ADM the way MainWindowVM does, against the device stand-in that device.runsettings
    /// configures: serial number 0001, CH1 = 1 V at 1 kHz, CH2 = 0.5 V at 3 kHz + 0.25 V at 250 Hz.
    /// </summary>
    public class ADMTests {
        /// <summary>
        /// What FFTAnalyserSettings.CreateADMSettings gives for the program's default settings.
        /// </summary>
        private static ADMSettings DefaultSettings() {
            // CycleLength 4096 equals 2 to the power CycleLength_ExponentOf2, 12; the tests below
            // expect waves of exactly 4096 samples.
            return new ADMSettings {
                SerialNumber = "0001",
                CycleLength = 4096,
                CycleLength_ExponentOf2 = 12,
                PretriggerLength = 0,
                Triggermode = Triggermode.Software,
                TriggerInSel = TriggerInSel.Ch1,
                OperationMode = OperationMode.Trigger,
                SampleChannel = SampleChannel.Both,
                ClockSource = ClockSource.Clk400k,
                ClockDivisionRatio = 1,
                Filter = FilterSel.FIL1,
                TrgLevel1 = 0,
                TrgLevel2 = 1000,
                InputSelCh1 = InputSelect.DC_10V,
                InputSelCh2 = InputSelect.DC_10V,
                WindowFunction = WindowFunction.HAMMING,
            };
        }

        [Fact]
        public void AcquisitionReturnsEachChannelsInputSampleForSample() {
            var adm = new ADM { Settings = DefaultSettings() };
            double[] ch1 = null, ch2 = null;
            var arrived = new ManualResetEventSlim();
            adm.Connect();
            try {
                // The handler is attached before Start so no wave is missed. It reads both
                // channels inside the callback and then sets the event that releases the waiting
                // test thread.
                adm.WaveArrived += sender => {
                    adm.Stop();
                    ch1 = adm.CodeToVoltage(adm.GetWave(Channel.CH1), Channel.CH1);
                    ch2 = adm.CodeToVoltage(adm.GetWave(Channel.CH2), Channel.CH2);
                    arrived.Set();
                };
                adm.Start();
                adm.SoftwareTrigger();
                // If no wave arrives within ten seconds, Wait returns false and the test fails
                // instead of hanging.
                Assert.True(arrived.Wait(TimeSpan.FromSeconds(10)));
            }
            finally {
                adm.DisConnect();
            }

            // Clk400k divided by ClockDivisionRatio + 1; one code step of DC_10V.
            double rate = 400000.0 / 2, step = 12.5 / (1 << 23);
            Assert.Equal(4096, ch1.Length);
            Assert.Equal(4096, ch2.Length);
            for (int k = 0; k < 4096; k++) {
                // For example, k = 50 gives t = 0.25 ms, a quarter period of 1 kHz, so ch1[50]
                // must lie within one step of 1 V.
                double t = k / rate;
                Assert.InRange(ch1[k] - Math.Sin(2 * Math.PI * 1000 * t), -step, step);
                Assert.InRange(ch2[k] - (0.5 * Math.Sin(2 * Math.PI * 3000 * t) + 0.25 * Math.Sin(2 * Math.PI * 250 * t)), -step, step);
            }
        }

        [Theory]
        [InlineData(InputSelect.DC_3_3V, 12.5 / 3)]
        [InlineData(InputSelect.DC_0_1V, 0.125)]
        public void FullScaleCodeReadsAsEachChannelsRange(InputSelect ch1Range, double ch1FullScale) {
            var settings = DefaultSettings();
            settings.InputSelCh1 = ch1Range;
            var adm = new ADM { Settings = settings };

            // Code 1 << 23 (8388608) reads as CH1's full scale to 12 decimal places, while CH2
            // keeps DC_10V and reads 12.5 V.
            Assert.Equal(ch1FullScale, adm.CodeToVoltage(1 << 23, Channel.CH1), 12);
            Assert.Equal(12.5, adm.CodeToVoltage(1 << 23, Channel.CH2), 12);
        }

        [Fact]
        public void ConnectToASerialNumberNoUnitHasThrowsDeviceNotFound() {
            var settings = DefaultSettings();
            settings.SerialNumber = "9999";
            var adm = new ADM { Settings = settings };

            // An unknown serial number makes Connect throw ArgumentException, and the test also
            // pins its exact message.
            var e = Assert.Throws<ArgumentException>(() => adm.Connect());
            Assert.Equal("デバイスがみつかりません", e.Message);
        }

        [Fact]
        public void GetWaveReturnsNullWhileFewerThanCycleLengthSamplesAreHeld() {
            var settings = DefaultSettings();
            // 48 kHz / 122, about 393 samples a second: 4096 take over ten seconds.
            settings.ClockSource = ClockSource.Clk48k;
            settings.ClockDivisionRatio = 121;
            var adm = new ADM { Settings = settings };
            adm.Connect();
            try {
                adm.Start();
                adm.SoftwareTrigger();
                // After 300 ms at about 393 samples a second, only about 118 samples are held, far
                // fewer than 4096, so GetWave returns null for both channels.
                Thread.Sleep(300);

                Assert.Null(adm.GetWave(Channel.CH1));
                Assert.Null(adm.GetWave(Channel.CH2));
            }
            finally {
                adm.DisConnect();
            }
        }
    }
}
