/*
 * Sets up a scope's two input channels and their difference (Math1) for a series of calibration
 * and eye-height measurements at three fixed data rates. Configure must run first because it picks
 * the two channels every other method uses. Each Init method then starts from InitDso, which
 * resets the scope and arms a rising-edge trigger on the first channel. It then adds acquisition
 * settings sized to the data rate, a clock recovery setup at the data rate and, for most, a
 * measurement threshold. The auto-scale helpers run the scope, read histogram min/max with
 * retries, and set the channel scale or range from the measured span.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using TelbeRen.ValiFrame.Base;
using TelbeRen.ValiFrame.Instruments;
using TelbeRen.ValiFrame.ProductFamilies.SerialBusFamily;

namespace TelbeRen.ValiFrame.SerialBusProducts.SataProduct
{
    public class Oscilloscope
    {
        #region ***** Class member variables *****

        /// <summary>
        /// Written only by SetAcquisitionForEyeHeightMeas, so it holds the count from the last
        /// eye-height setup and stays 1 until then.
        /// </summary>
        public uint m_NumAcquisitions = 1;
        private VFAgDso m_Dso;
        private IVFAgDsoChannel m_ScopeCh1;
        private IVFAgDsoChannel m_ScopeCh2;

        /// <summary>
        /// Passed to EqualizationMeasurement in Configure as its low-pass setting (10 GHz).
        /// </summary>
        private static readonly double LowPassFilterTp1VoltageMeasurement = 10E9;

        private EqualizationMeasurement m_EqMeasurement;
        /// <summary>
        /// Maps each supported rate enum to bits per second, which is also used as the clock
        /// recovery frequency and to turn UI counts into time.
        /// </summary>
        private IDictionary<DataRateE, double> DataRateDictionary = new Dictionary<DataRateE, double>
        {
            {DataRateE.DataRate1_5G, 1.5E9},
            {DataRateE.DataRate3G, 3E9},
            {DataRateE.DataRate6G, 6E9}
        };

        #endregion

        #region ***** Class construction *****

        /// <summary>
        /// The two-minute timeout is set on the shared instrument object, so it affects every
        /// command this class sends through it.
        /// </summary>
        public Oscilloscope(VFAgDso dso)
        {
            m_Dso = dso;
            m_Dso.TimeOut = TimeSpan.FromMinutes(2);
        }

        #endregion

        /// <summary>
        /// A rate missing from the dictionary is not an error: TryGetValue leaves returnVal at 0.0,
        /// so e.g. DataRate3G gives 3E9 but an unmapped value gives 0.
        /// </summary>
        private double GetDataRateDouble(DataRateE dataRateEnum)
        {
            double returnVal;
            DataRateDictionary.TryGetValue(dataRateEnum, out returnVal);
            return returnVal;
        }



        /// <summary>
        /// Configure channels for sata
        /// </summary>
        internal void Configure()
        {
            // in preparation of ch 1 component test
            if (m_Dso.NumberOfChannels > 2)
            {
                // On scopes with more than two channels the pair is Channel1 and Channel3;
                // otherwise Channel1 and Channel2. Channel1 is the first channel in both cases,
                // which is why later methods can trigger on Channel1 directly.
                m_ScopeCh1 = m_Dso.GetChannel(ScopeSourceE.Channel1);
                m_ScopeCh2 = m_Dso.GetChannel(ScopeSourceE.Channel3);
            }
            else
            {
                m_ScopeCh1 = m_Dso.GetChannel(ScopeSourceE.Channel1);
                m_ScopeCh2 = m_Dso.GetChannel(ScopeSourceE.Channel2);
            }

            // Setup default is LowPassFilterTp1
            m_EqMeasurement = new EqualizationMeasurement(m_Dso as IVFRealTimeOscilloscope, LowPassFilterTp1VoltageMeasurement, m_ScopeCh1.Source, m_ScopeCh2.Source);
        }

        /// <summary>
        /// Reset instrument to default
        /// </summary>
        internal void Reset()
        {
            // Needs Configure first, because the last step uses m_ScopeCh1.
            m_Dso.Reset();
            m_Dso.ResetAllChannels();
            var oscillo = new OscilloscopeMeasurement(m_Dso);
            // After every channel and function is hidden, only the first selected channel is shown
            // again.
            oscillo.HideAllChannelsAndFunctions();
            m_ScopeCh1.SetDisplay(true);
        }

        /// <summary>
        /// Init DSO for measurements
        /// </summary>
        /// <param name="dataRate"></param>
        /// <param name="initialRange"></param>
        internal void InitDso(DataRateE dataRate, double initialRange = 2.0)
        {
            // Reset also clears any earlier channel and trigger state, so every Init method starts
            // from the same baseline.
            Reset();
            if (m_Dso.IsUxr)
            {
                m_Dso.SetTriggerHighBandwidth(true);
            }

            // Both selected channels get the same range, 2.0 by default.
            m_ScopeCh1.SetRange(initialRange);
            m_ScopeCh2.SetRange(initialRange);
            // Hides each physical channel the scope reports, then shows only the first selected
            // channel. A two-channel scope skips the Channel3 and Channel4 calls.
            m_Dso.GetChannel(ScopeSourceE.Channel1).SetDisplay(false);
            m_Dso.GetChannel(ScopeSourceE.Channel2).SetDisplay(false);
            if (m_Dso.NumberOfChannels > 2)
            {
                m_Dso.GetChannel(ScopeSourceE.Channel3).SetDisplay(false);
            }
            if (m_Dso.NumberOfChannels > 3)
            {
                m_Dso.GetChannel(ScopeSourceE.Channel4).SetDisplay(false);
            }
            m_ScopeCh1.SetDisplay(true);
            
            // Converts the channel source to a trigger source by name, e.g. Channel1 to
            // DsoTriggerSourceE.Channel1. A source with no trigger member of the same name makes
            // the parse fail.
            var triggerSource = VFUtilities.ParseEnum<DsoTriggerSourceE>(m_ScopeCh1.Source.ToString());
            var trg = new VFTriggerEdgeSetup(triggerSource, DsoTriggerSlopeE.Positive);
            m_Dso.SetTriggerEdgeMode(trg);
            if (m_Dso.IsUxr)
            {
                m_Dso.SetTriggerHighBandwidth(true);
            }
            m_Dso.SetTriggerHysteresis(DsoTriggerHysteresisE.HighSensitivity);
        }

        internal void InitDeEmphasisCal(DataRateE dataRateEnum)
        {
            // The steps from here on follow the same pattern as the other Init methods: base
            // setup, acquisition sized by data rate, then rate-specific time base, clock, math and
            // trigger.
            InitDso(dataRateEnum);
            SetAcquisition(dataRateEnum);

            // 0.1 ns per division, e.g. at 6 Gb/s one UI of about 167 ps spans about 1.7
            // divisions.
            m_Dso.SetTimeBaseScale(0.1e-9);     // Temporarily, testing for Sj-RJ

            var clockMethod = new VFScopeClockMethodSetup("SATA_DeEmph_Cal");
            clockMethod.Frequency = GetDataRateDouble(dataRateEnum);
            clockMethod.FixedMode = FixedModeE.Set;
            // The clock is recovered at the nominal data rate from the dictionary, e.g. 1.5E9 for
            // DataRate1_5G.
            m_Dso.SetClockMethod(DsoClockMethodE.Free, clockMethod);
            // Math1 = first channel minus second channel, giving the differential signal.
            m_Dso.SetMathFunction(DsoMathFunctionE.Math1, DSOFunctionE.Subtract, m_ScopeCh1.Source, m_ScopeCh2.Source);
            var trg = new VFTriggerEdgeSetup(DsoTriggerSourceE.Channel1, DsoTriggerSlopeE.Positive);
            m_Dso.SetTriggerEdgeMode(trg);
            m_Dso.SetTriggerLevel(ScopeSourceE.Channel1, 0);
            m_Dso.SetTriggerSweep(DsoTriggerSweepE.Video);
            m_Dso.SetInterpolate(true);
            var measurement = new VFScopeMeasurementSetup("SATA_DeEmph_Cal", DsoMeasParTypeE.Amplitude);
            // Thresholds of +25 mV, 0 V and -25 mV are applied to the MaskTest source.
            measurement.SetVoltageThreshold(ScopeSourceE.MaskTest, 25E-3, 0, -25E-3);
            m_Dso.SetMeasurementParameter(measurement);
        }

        internal void InitSjCal(DataRateE dataRateEnum, double initDiffVoltage, IVFEzjitPlus ezjit)
        {
            // Unlike the other Init methods, Math1 is defined before auto-scaling here, so
            // AutoScaleDifferential works with the difference already present.
            InitDso(dataRateEnum);
            SetAcquisition(dataRateEnum);

            m_Dso.SetTimeBaseScale(10e-6); // Initial setting enough for 500 k samples in 50 ms engine interval

            // Create math for differential measurement
            m_Dso.SetMathFunction(DsoMathFunctionE.Math1, DSOFunctionE.Subtract, m_ScopeCh1.Source, m_ScopeCh2.Source);
            // This returns at once when the instrument is in DoNotConnect mode.
            AutoScaleDifferential(initDiffVoltage);
            m_Dso.DisplaySource(ScopeSourceE.Math1, true, EqualizerSourceE.MaskTest);
            var trg = new VFTriggerEdgeSetup(DsoTriggerSourceE.Channel1, DsoTriggerSlopeE.Positive);
            m_Dso.SetTriggerEdgeMode(trg);
            m_Dso.SetTriggerLevel(ScopeSourceE.Channel1, 0);
            m_Dso.SetTriggerSweep(DsoTriggerSweepE.Video);

            // Setup measurement
            var measurement = new VFScopeMeasurementSetup("default", DsoMeasParTypeE.Amplitude);
            measurement.SetVoltageThreshold(ScopeSourceE.MaskTest, 25E-3, 0, -25E-3);
            m_Dso.SetMeasurementParameter(measurement);

            var clockMethod = new VFScopeClockMethodSetup("default");
            clockMethod.Frequency = GetDataRateDouble(dataRateEnum);
            clockMethod.FixedMode = FixedModeE.Set;
            m_Dso.SetClockMethod(DsoClockMethodE.Free, clockMethod);

            // Configures the jitter analysis data length on the ezjit object passed in.
            ezjit.SetDataLength(EzJitDataLengthModeE.Predefined, 0, 0, 4);
        }

        internal void InitForEyeHeightMeas(DataRateE dataRateEnum, bool useDeEmphasis)
        {
            InitDso(dataRateEnum);
            // The acquisition depth is sized to 1E6 UI instead of the per-rate depths, and
            // m_NumAcquisitions is updated.
            SetAcquisitionForEyeHeightMeas(dataRateEnum);

            var clockMethod = new VFScopeClockMethodSetup("SATA_Diff_Volt_Cal");
            clockMethod.Frequency = GetDataRateDouble(dataRateEnum);
            clockMethod.FixedMode = FixedModeE.Set;
            m_Dso.SetClockMethod(DsoClockMethodE.Free, clockMethod);

            // Create math for differential measurement
            m_Dso.SetMathFunction(DsoMathFunctionE.Math1, DSOFunctionE.Subtract, m_ScopeCh1.Source, m_ScopeCh2.Source);
            var trg = new VFTriggerEdgeSetup(DsoTriggerSourceE.Channel1, DsoTriggerSlopeE.Positive);
            m_Dso.SetTriggerEdgeMode(trg);
            m_Dso.SetTriggerLevel(ScopeSourceE.Channel1, 0);
            m_Dso.SetTriggerSweep(DsoTriggerSweepE.Video);
            m_Dso.SetInterpolate(true);
            // Setup measurement
            var measurement = new VFScopeMeasurementSetup("default", DsoMeasParTypeE.Amplitude);
            measurement.SetVoltageThreshold(ScopeSourceE.MaskTest, 25E-3, 0, -25E-3);
            m_Dso.SetMeasurementParameter(measurement);
            // With de-emphasis the Math1 mask folding uses a manual offset; otherwise no offset.
            if (useDeEmphasis) m_Dso.SetMaskFoldingBit(MaskFoldingTypeE.ManualOffset, ScopeSourceE.Math1);
            else m_Dso.SetMaskFoldingBit(MaskFoldingTypeE.NoOffset, ScopeSourceE.Math1);
        }

        internal void InitIsiCal(DataRateE dataRateEnum, double initDiffVoltage)
        {
            InitDso(dataRateEnum);
            SetAcquisition(dataRateEnum);

            // ISI cal uses sampled 00000000111111 sequence -> two tones
            m_Dso.SetTimeBaseScale((1.0 / GetDataRateDouble(dataRateEnum) / 10.0) * 1.5); // 0.15*UI
            var trg = new VFTriggerEdgeSetup(DsoTriggerSourceE.Channel1, DsoTriggerSlopeE.Positive);
            m_Dso.SetTriggerEdgeMode(trg);
            m_Dso.SetTriggerLevel(ScopeSourceE.Channel1, 0);
            m_Dso.SetTriggerSweep(DsoTriggerSweepE.Video);
            m_Dso.SetInterpolate(true);
            var clockMethod = new VFScopeClockMethodSetup("default");
            clockMethod.Frequency = GetDataRateDouble(dataRateEnum);
            clockMethod.FixedMode = FixedModeE.Set;
            m_Dso.SetClockMethod(DsoClockMethodE.Free, clockMethod);
            // Create math for differential measurement
            m_Dso.SetMathFunction(DsoMathFunctionE.Math1, DSOFunctionE.Subtract, m_ScopeCh1.Source, m_ScopeCh2.Source); // Differential channels
            m_Dso.DisplaySource(ScopeSourceE.Math1, true, EqualizerSourceE.MaskTest);
            AutoScaleDifferential(initDiffVoltage);
            // Acquisition is stopped and the display cleared after auto-scaling, so mask folding
            // and color grade start with no earlier waveforms.
            m_Dso.StopAcquiring();
            m_Dso.ClearDisplay();
            m_Dso.SetMaskFoldingBit(MaskFoldingTypeE.NoOffset, ScopeSourceE.Math1);
            m_Dso.SetMaskEyeFolding(true, ScopeSourceE.MaskTest);
            m_Dso.SetColorGrade(true, ScopeSourceE.MaskTest);
        }

        internal void InitRjCal(DataRateE dataRateEnum, double initDiffVoltage, IVFEzjitPlus ezjit)
        {
            InitDso(dataRateEnum);

            SetAcquisition(dataRateEnum);
            m_Dso.SetTimeBaseScale(10e-6); // Initial setting enough for 500 k samples in 50 ms engine interval
            // Each single-ended channel is scaled on its own before Math1 is built and the
            // difference is scaled.
            AutoScaleChannel(m_ScopeCh1, initDiffVoltage);
            AutoScaleChannel(m_ScopeCh2, initDiffVoltage);
            // Create math for differential measurement
            m_Dso.SetMathFunction(DsoMathFunctionE.Math1, DSOFunctionE.Subtract, m_ScopeCh1.Source, m_ScopeCh2.Source); // Differential channels
            AutoScaleDifferential(initDiffVoltage);
            m_Dso.DisplaySource(ScopeSourceE.Math1, true, EqualizerSourceE.MaskTest);

            var trg = new VFTriggerEdgeSetup(DsoTriggerSourceE.Channel1, DsoTriggerSlopeE.Positive);
            m_Dso.SetTriggerEdgeMode(trg);
            m_Dso.SetTriggerLevel(ScopeSourceE.Channel1, 0);
            m_Dso.SetTriggerSweep(DsoTriggerSweepE.Video);

            // Setup measurement
            var measurement = new VFScopeMeasurementSetup("default", DsoMeasParTypeE.Amplitude);
            measurement.SetVoltageThreshold(ScopeSourceE.MaskTest, 25E-3, 0, -25E-3);
            m_Dso.SetMeasurementParameter(measurement);

            var clockMethod = new VFScopeClockMethodSetup("default");
            clockMethod.Frequency = GetDataRateDouble(dataRateEnum);
            clockMethod.FixedMode = FixedModeE.Set;
            m_Dso.SetClockMethod(DsoClockMethodE.Free, clockMethod);

            ezjit.SetDataLength(EzJitDataLengthModeE.Predefined, 0, 0, 4);
        }

        /// <summary>
        /// The depth is 100 µs of data at every supported rate, e.g. 150E3 UI / 1.5E9 = 1E-4 s. Any
        /// other rate throws before the scope is touched.
        /// </summary>
        private void SetAcquisition(DataRateE dataRateEnum)
        {
            double historyMemoryDepthNoiseCalUi;

            switch (dataRateEnum) // Requires 450 k UI (three longest datapatterns) until data rate effect is included
            {
                case DataRateE.DataRate1_5G:
                    historyMemoryDepthNoiseCalUi = 150E3;
                    break;
                case DataRateE.DataRate3G:
                    historyMemoryDepthNoiseCalUi = 300E3;
                    break;
                case DataRateE.DataRate6G:
                    historyMemoryDepthNoiseCalUi = 600E3;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            SetAcquisitionSettings(historyMemoryDepthNoiseCalUi, dataRateEnum);
        }

        /// <summary>
        /// The order matters: GetSamplePoints reads the scope's current acquisition settings, so it
        /// must run after SetAcquisitionSettings.
        /// </summary>
        private void SetAcquisitionForEyeHeightMeas(DataRateE dataRateEnum)
        {
            double neededNoOfAcquisitions;

            double historyMemoryDepthNoiseCalUi;

            // Eye height
            historyMemoryDepthNoiseCalUi = 1E6; // Is Averages dependant! use 1E6 to set test given 500k UI app target
            SetAcquisitionSettings(historyMemoryDepthNoiseCalUi, dataRateEnum);
            // For example, with 2E6 samples at 6E9: 5E6 x 2E6 / 6E9 = 1666.7, divided by 1E6 and
            // rounded up gives 1 acquisition.
            neededNoOfAcquisitions = (5E6 * GetSamplePoints()) / GetDataRateDouble(dataRateEnum);
            m_NumAcquisitions = (uint)Math.Ceiling(neededNoOfAcquisitions / historyMemoryDepthNoiseCalUi);
        }

        private void SetAcquisitionSettings(double numberOfUi, DataRateE dataRateEnum)
        {
            double srsMinFreq;
            double xUrMinFreq;
            double uxrMinFreq;

            // 1.5G and 3G share the lower minimum frequencies, and every other rate takes the else
            // branch.
            if (dataRateEnum == DataRateE.DataRate1_5G || dataRateEnum == DataRateE.DataRate3G)
            {
                srsMinFreq = 10E9;
                xUrMinFreq = 8E9;
                uxrMinFreq = 6E9;
            }
            else
            {
                // Gen3
                srsMinFreq = 12E9;
                xUrMinFreq = 10E9;
                uxrMinFreq = 10E9;
            }

            // There are twelve candidates: each of the three minimum frequencies is paired with
            // 40E9, 20E9, 64E9 and 32E9 in turn. All use the same UI count and data rate, and the
            // array goes to the scope as one list.
            AcquisitionSettings[] acquisitionSettings =
            {
                // ENOB 2
                AcquisitionSettings.FromNumberOfUi(srsMinFreq, 40E9, numberOfUi, GetDataRateDouble(dataRateEnum)),
                AcquisitionSettings.FromNumberOfUi(xUrMinFreq, 40E9, numberOfUi, GetDataRateDouble(dataRateEnum)),
                AcquisitionSettings.FromNumberOfUi(uxrMinFreq, 40E9, numberOfUi, GetDataRateDouble(dataRateEnum)),
                // ENOB 3
                AcquisitionSettings.FromNumberOfUi(srsMinFreq, 20E9, numberOfUi, GetDataRateDouble(dataRateEnum)),
                AcquisitionSettings.FromNumberOfUi(xUrMinFreq, 20E9, numberOfUi, GetDataRateDouble(dataRateEnum)),
                AcquisitionSettings.FromNumberOfUi(uxrMinFreq, 20E9, numberOfUi, GetDataRateDouble(dataRateEnum)),
                // ENOB 3 performance mode
                AcquisitionSettings.FromNumberOfUi(srsMinFreq, 64E9, numberOfUi, GetDataRateDouble(dataRateEnum)),
                AcquisitionSettings.FromNumberOfUi(xUrMinFreq, 64E9, numberOfUi, GetDataRateDouble(dataRateEnum)),
                AcquisitionSettings.FromNumberOfUi(uxrMinFreq, 64E9, numberOfUi, GetDataRateDouble(dataRateEnum)),
                // ENOB 4
                AcquisitionSettings.FromNumberOfUi(srsMinFreq, 32E9, numberOfUi, GetDataRateDouble(dataRateEnum)),
                AcquisitionSettings.FromNumberOfUi(xUrMinFreq, 32E9, numberOfUi, GetDataRateDouble(dataRateEnum)),
                AcquisitionSettings.FromNumberOfUi(uxrMinFreq, 32E9, numberOfUi, GetDataRateDouble(dataRateEnum)),
            };

            m_Dso.SetAcquisition(acquisitionSettings);
        }

        private void AutoScaleDifferential(double initialRange)
        {
            // In DoNotConnect mode nothing is changed, not even the point count.
            if (m_Dso.DoNotConnect) return;
            // The current point count is saved and restored at the end, so the short 0.5 µs record
            // used here (e.g. 80E9 Sa/s x 0.5e-6 = 40000 points) doesn't carry over.
            var previousPoints = m_Dso.GetPoints();
            var sampleRate = m_Dso.GetSampleRate();
            m_Dso.SetPoints((int)(sampleRate * 0.5e-6));
            // The range passed to the peak-to-peak measurements is capped at 8.
            if (initialRange > 8)
            {
                initialRange = 8;
            }
            
            // Differential mode is turned off so each input can be measured alone. The second
            // channel is measured first with only it displayed, then the first channel.
            m_ScopeCh1.SetDifferential(false);
            System.Threading.Thread.Sleep(TimeSpan.FromMilliseconds(20));
            m_ScopeCh2.SetDisplay(true);
            m_ScopeCh1.SetDisplay(false);
            System.Threading.Thread.Sleep(TimeSpan.FromMilliseconds(20));
            
            // First get min max of m_ScopeCh2
            new OscilloscopeMeasurement(m_Dso).MeasureAmplitudePeakPeak(m_ScopeCh2, 16, 0.1, initialRange, 1.2);
            m_ScopeCh2.SetDisplay(false);
            m_ScopeCh1.SetDisplay(true);
            System.Threading.Thread.Sleep(TimeSpan.FromMilliseconds(20));
            
            // Then get min max of m_ScopeCh1
            new OscilloscopeMeasurement(m_Dso).MeasureAmplitudePeakPeak(m_ScopeCh1, 16, 0.1, initialRange, 1.2);
            // Differential mode is turned back on only after both single-ended measurements,
            // followed by auto display, averaging 0 and the saved point count.
            m_ScopeCh1.SetDifferential(true);
            System.Threading.Thread.Sleep(TimeSpan.FromMilliseconds(50));
            m_ScopeCh1.SetDisplayAuto(true);
            System.Threading.Thread.Sleep(TimeSpan.FromMilliseconds(20));
            m_Dso.SetAveraging(0);
            System.Threading.Thread.Sleep(TimeSpan.FromMilliseconds(20));
            m_Dso.SetPoints(previousPoints);
        }

        /// <summary>
        /// Scales the two selected channels, then Math1, in that order. The Math1 pass is made
        /// after the channels have been set.
        /// </summary>
        internal void AutoScaleSource(double initialAmplitude)
        {
            AutoScaleSource(m_ScopeCh1.Source, initialAmplitude);
            AutoScaleSource(m_ScopeCh2.Source, initialAmplitude);
            AutoScaleSource(ScopeSourceE.Math1, initialAmplitude);
        }

        /// <summary>
        /// Auto scale a Source on scope. The scale will be designed to fit 2x initialAmplitude on screen
        /// </summary>
        /// <param name="source"></param>
        /// <param name="initialAmplitude"></param>
        internal void AutoScaleSource(ScopeSourceE source, double initialAmplitude)
        {
            // The starting scale is a quarter of the amplitude per division, e.g. 0.8 V gives 0.2
            // V/div. On an IsUxrSenior scope, physical channels are capped at 0.5 V/div.
            var amplitude = initialAmplitude / 4;
            if (source == ScopeSourceE.Channel1 ||
                source == ScopeSourceE.Channel2 ||
                source == ScopeSourceE.Channel3 ||
                source == ScopeSourceE.Channel4)
            {
                if (m_Dso.IsUxrSenior && amplitude > 0.5)
                    amplitude = 0.5; 
            }
            m_Dso.GetChannel(source).SetScale(amplitude);
            // All channels and math functions are hidden and then only the target source is shown,
            // so the histogram reads that source alone.
            m_Dso.DisplaySource(ScopeSourceE.Channel1, false, EqualizerSourceE.MaskTest);
            m_Dso.DisplaySource(ScopeSourceE.Channel2, false, EqualizerSourceE.MaskTest);
            
            if (m_Dso.NumberOfChannels > 2)
            {
                m_Dso.DisplaySource(ScopeSourceE.Channel3, false, EqualizerSourceE.MaskTest);
            }

            if (m_Dso.NumberOfChannels > 3)
            {
                m_Dso.DisplaySource(ScopeSourceE.Channel4, false, EqualizerSourceE.MaskTest);
            }

            m_Dso.DisplaySource(ScopeSourceE.Math1, false, EqualizerSourceE.MaskTest);
            m_Dso.DisplaySource(ScopeSourceE.Math2, false, EqualizerSourceE.MaskTest);
            m_Dso.DisplaySource(ScopeSourceE.Math3, false, EqualizerSourceE.MaskTest);
            m_Dso.DisplaySource(ScopeSourceE.Math4, false, EqualizerSourceE.MaskTest);

            m_Dso.DisplaySource(source, true, EqualizerSourceE.MaskTest);
            if (source == ScopeSourceE.Channel1 ||
                source == ScopeSourceE.Channel2 ||
                source == ScopeSourceE.Channel3 ||
                source == ScopeSourceE.Channel4)
            {
                m_Dso.SetTriggerLevel(source, 0);
            }
            // Auto sweep lets the scope acquire even without a valid trigger.
            m_Dso.SetTriggerSweep(DsoTriggerSweepE.Auto);

            m_Dso.Run();
            // The histogram window spans ±2 x initialAmplitude vertically and ±5 time-base
            // divisions horizontally, e.g. ±50 µs at 10 µs/div.
            m_Dso.SetHistogramVerticalLimits(initialAmplitude * 2, -initialAmplitude * 2);
            Thread.Sleep(500);
            m_Dso.SetHistogramHorizontalLimits(-m_Dso.GetTimeBaseScale() * 5, m_Dso.GetTimeBaseScale() * 5);
            Thread.Sleep(500);
            m_Dso.SetHistogramAxis(HistogramAxisE.Horizontal);
            Thread.Sleep(500);
            m_Dso.SetHistogramDisplay(true);
            Thread.Sleep(500);
            int counter = 0;
            double min = -initialAmplitude;
            double max = initialAmplitude;
            // A read at or above 2.49999e36 counts as failed. Each retry waits longer (500 ms x
            // attempt, twice), and there are at most 11 attempts, about 66 s in all, before the
            // exception below.
            do
            {
                Thread.Sleep(500 * (counter + 1));
                min = m_Dso.GetHistogramMin();
                Thread.Sleep(500 * (counter + 1));
                max = m_Dso.GetHistogramMax();
                counter++;
            } while ((max >= 2.49999e36 || min >= 2.49999e36) && (counter <= 10));

            if (max >= 2.49999e36 || min >= 2.49999e36)
            {
                throw new Exception("DSO: Can not autoscale source" +  source.ToString() + " at " + initialAmplitude.ToString() + "V. Please check connections");
            }
            
            double coarseRange;
            if (source == ScopeSourceE.Channel1 ||
                source == ScopeSourceE.Channel2 ||
                source == ScopeSourceE.Channel3 ||
                source == ScopeSourceE.Channel4)
            {
                // Channels get a per-division scale of span/6 with a 1 mV floor, e.g. -0.3 to 0.3
                // V gives 0.1 V/div. The channel is then hidden again.
                coarseRange = (max - min) / 6;
                if (coarseRange < 0.001) coarseRange = 0.001;
                m_Dso.GetChannel(source).SetScale(coarseRange);
                m_Dso.DisplaySource(source, false, EqualizerSourceE.MaskTest);

                m_Dso.SetHistogramDisplay(false);
            }
            else
            {
                // Math sources get a full range of 1.4 x span instead, e.g. 0.6 V gives 0.84 V,
                // and stay displayed.
                coarseRange = (max - min) * 1.4; // minor extra jump
                m_Dso.GetChannel(source).SetRange(coarseRange);
                m_Dso.SetHistogramDisplay(false);
            }
        }

        private AcquisitionSettings GetAcquisitionSettings()
        {
            return m_Dso.GetCurrentAcquisitionSettings();
        }

        /// <summary>
        /// Reads the sample count from the scope each time, so the value reflects whichever
        /// acquisition settings were applied last.
        /// </summary>
        private double GetSamplePoints()
        {
            return GetAcquisitionSettings().NumberOfSamples;
        }

        /// <summary>
        /// Auto scale a Source on scope. The scale will be designed to fit 4x initialAmplitude on screen
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="initialAmplitude"></param>
        /// <returns></returns>
        private double AutoScaleChannel(IVFAgDsoChannel channel, double initialAmplitude)
        {
            // The starting scale is capped at 0.3 V/div, e.g. 2.0 V gives 0.3 and 0.8 V gives 0.2.
            var amplitude = Math.Min(0.3, initialAmplitude / 4);
            channel.SetScale(amplitude);
            new OscilloscopeMeasurement(m_Dso).HideAllChannelsAndFunctions();

            channel.SetDisplay(true);

            // Triggers on the channel itself at 0 V with auto sweep, so the histogram fills even
            // on a weak signal.
            new OscilloscopeMeasurement(m_Dso).SetPositiveTrigger(channel.Source, 0, DsoTriggerSweepE.Auto);

            m_Dso.Run();
            m_Dso.SetHistogramVerticalLimits(initialAmplitude * 2, -initialAmplitude * 2);
            Thread.Sleep(TimeSpan.FromMilliseconds(50));
            m_Dso.SetHistogramHorizontalLimits(-m_Dso.GetTimeBaseScale() * 5, m_Dso.GetTimeBaseScale() * 5);
            Thread.Sleep(TimeSpan.FromMilliseconds(50));
            m_Dso.SetHistogramAxis(HistogramAxisE.Horizontal);
            Thread.Sleep(TimeSpan.FromMilliseconds(50));
            m_Dso.SetHistogramDisplay(true);
            int counter = 0;
            double min = -initialAmplitude;
            double max = initialAmplitude;
            // Fixed one-second retries, at most 11 attempts (about 11 s), using the same failure
            // threshold as AutoScaleSource.
            do
            {
                Thread.Sleep(TimeSpan.FromMilliseconds(500));
                min = m_Dso.GetHistogramMin();
                Thread.Sleep(TimeSpan.FromMilliseconds(500));
                max = m_Dso.GetHistogramMax();
                counter++;
            } while ((max >= 2.49999e36 || min >= 2.49999e36) && (counter <= 10));

            if (max >= 2.49999e36 || min >= 2.49999e36)
            {
                throw new Exception("DSO: Can not autoscale channel" +  channel.Index.ToString() + " at " + initialAmplitude.ToString() + "V. Please check connections");
            }

            // Per-division scale is span/7.5 and is halved when the channel is in differential
            // mode, e.g. 1.2 V span gives 0.16, or 0.08 when differential. The value is also
            // returned.
            var coarseRange = (max - min) / 7.5;

            if (channel.GetDifferential())
            {
                coarseRange /= 2;
            }

            channel.SetScale(coarseRange);
            channel.SetDisplay(false);
            m_Dso.SetHistogramDisplay(false);
            return coarseRange;
        }
    }
}
