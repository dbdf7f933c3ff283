/*
 * Checks the error detectors that the SATA product drives. An M8000 detector runs on the simulated
 * bench: its clock recovery follows the Gen3 receiver properties, and it aligns to and counts the
 * frames the DUT loops back. ErrorDetectorCustom runs over a reader that records its calls. That
 * record shows where the detector stops the reader to read its counters and where it reads while
 * running.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using TelbeRen.ValiFrame.Base;
using TelbeRen.ValiFrame.Instruments;
using TelbeRen.ValiFrame.Sequence;
using TelbeRen.ValiFrame.SerialBusProducts.SataProduct;
using Xunit;

namespace TelbeRen.Tests.Sata
{
	public class ErrorDetectorTests
	{
		[Fact]
		public void M8000Detector_SetsTheClockRecoveryOfTheRateAndFollowsDutSsc()
		{
			using (SataSetup setup = new SataSetup("Data Generator Type=M8040A", "Error Detector Type=M8040A"))
			{
				// AddRx brings the setup up and adds the Gen3 receiver subset, whose single subset
				// holds the CDR properties.
				VFProcedureSubset gen3 = Receiver.AddRx(setup, "AddRxGen3").Subsets.Single();
				VFValue symbolRate = (VFValue)gen3.Properties["CDR symbol rate"];
				Assert.Equal(8e6, ((VFValue)gen3.Properties["CDR Bandwidth"]).Value);
				Assert.Equal(VFAccessRights.Editable, symbolRate.AccessRights.Value);
				Assert.Equal(6e9, symbolRate.Value);

				setup.Product.DutSscEnabled.Value = true;
				// With DUT SSC on, the symbol rate is lowered by 2500 ppm: 6e9 × (1 − 0.0025) =
				// 5.985e9.
				Assert.Equal(5.985e9, symbolRate.Value);
				// Init carries the properties into the analyzer, which then holds the 8 MHz
				// bandwidth and the lowered rate.
				setup.Product.ErrorDetector.Init(DataRateE.DataRate6G, true, true);
				SataFrameGenerator analyzer = setup.Station.FrameGenerator;
				Assert.Equal(new[] { 8e6, 5.985e9 }, new[] { analyzer.CdrLoopBandwidth, analyzer.AnalyzerSymbolRate });
				Assert.Equal(JBertSymbolFramePresetE.Framing99b, ((VFAgM8000)setup.Station.DataGenerator).CodingConfiguration);

				((VFValue)gen3.Properties["CDR Bandwidth"]).Value = 4e6;
				// At 4 MHz bandwidth, Narrowband Type2 is the only loop selection left visible.
				Assert.Equal("Narrowband Type2", string.Join(" ", ((VFEnum<M8000CdrLoopSelectionE>)gen3.Properties["Loop Selection"]).VisibleValues));
			}
		}

		[Fact]
		public void M8000Detector_AlignsAndCountsTheFramesTheDutLoopsBack()
		{
			using (SataSetup setup = new SataSetup())
			{
				Assert.True(setup.BringUp());
				IErrorDetector detector = setup.Product.ErrorDetector;
				SataFrameGenerator analyzer = setup.Station.FrameGenerator;
				setup.Product.Bert.SetupSequence(SequenceE.Dbist, DataRateE.DataRate6G);
				// Alignment and counting below run with the sequencer loop broken; restarting the
				// sequencer at the end makes alignment fail and the received count zero.
				analyzer.BreakSequencerLoop();

				setup.Product.UseFullAutoAlign.Value = false;
				Assert.True(detector.InitSamplePosition(false));
				// With full auto-align off, InitSamplePosition(false) puts the delay at 0.5 UI and
				// leaves the threshold as NaN; passing true then sets the threshold to 0.
				Assert.Equal(new[] { 0.5, double.NaN }, new[] { analyzer.SampleDelayUI, analyzer.SampleThresholdVolt });
				Assert.True(detector.InitSamplePosition(true));
				Assert.Equal(0, analyzer.SampleThresholdVolt);

				detector.Start();
				detector.ReSynchronize();
				detector.ResetCounters();
				Thread.Sleep(100);
				ErrorRatioMeasurementResult counters = detector.GetCounters();
				// After 100 ms at 6e9, the count must reach 0.1 × 6e9 / 92160, about 6510.
				Assert.True(counters.ReceivedCounter >= 0.1 * 6e9 / 92160);
				Assert.Equal(0, counters.ErrorCounter);

				analyzer.RestartSequencer();
				Assert.False(detector.InitSamplePosition(true));
				Assert.Equal(0, detector.GetCounters().ReceivedCounter);
			}
		}

		/// <summary>
		/// A reader that counts as it is told and notes the calls.
		/// </summary>
		class BerReader : IBerReader
		{
			/// <summary>
			/// Each call is recorded as one word, in order. Connect, Disconnect and the support
			/// query record nothing.
			/// </summary>
			public List<string> Calls { get; } = new List<string>();

			public bool ReadsWithoutStop { get; set; }

			public void Connect(string address) { }

			public void Disconnect() { }

			public void Init(string state) { Calls.Add(state); }

			public void Start() { Calls.Add("Start"); }

			public void Stop() { Calls.Add("Stop"); }

			public void ResetDut() { Calls.Add("Reset"); }

			public bool GetReadCounterWithoutStopSupported() { return ReadsWithoutStop; }

			public void GetCounter(ref double receivedCounter, ref double errorCounter)
			{
				Calls.Add("Read");
				// Fixed counts, so the result can be checked as passed on unchanged.
				receivedCounter = 5000;
				errorCounter = 2;
			}
		}

		/// <summary>
		/// Without read-without-stop support, the detector stops the reader around the read and
		/// starts it again; with it, the detector reads while the reader runs.
		/// </summary>
		[Theory]
		[InlineData(false, "Start Reset Stop Read Start")]
		[InlineData(true, "Start Reset Read")]
		public void CustomDetector_ReadsTheCountersOfItsReaderStoppingItWhereItMust(bool readsWithoutStop, string calls)
		{
			BerReader reader = new BerReader { ReadsWithoutStop = readsWithoutStop };
			IErrorDetector detector = new ErrorDetectorCustom(reader);
			detector.Start();
			detector.ResetCounters();
			ErrorRatioMeasurementResult counters = detector.GetCounters();
			Assert.Equal(new[] { 5000.0, 2.0 }, new[] { counters.ReceivedCounter, counters.ErrorCounter });
			Assert.Equal(calls, string.Join(" ", reader.Calls));
		}
	}
}
