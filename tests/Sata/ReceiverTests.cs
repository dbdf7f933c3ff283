/*
 * Runs the SATA receiver procedures on the simulated bench. Each test adds the receiver subset
 * through Receiver and sets a procedure's properties from name=value strings. It then runs the
 * procedure through the sequencer and reads its result table. The DUT is the bench singleton's, so
 * lowering one of its tolerances after a pass makes the same procedure fail. Lookups use Single
 * throughout, so a missing or repeated property, procedure or table name fails the test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using TelbeRen.ValiFrame.Base;
using TelbeRen.ValiFrame.Instruments;
using TelbeRen.ValiFrame.Logging;
using TelbeRen.ValiFrame.Sequence;
using TelbeRen.ValiFrame.SerialBusProducts.SataProduct;
using Xunit;

namespace TelbeRen.Tests.Sata
{
	/// <summary>
	/// The receiver tests as SataProduct.Configure adds them after its licence check (the
	/// receiver settings, then the procedures of a rate), with the shortest waits their settings
	/// allow; a failed BIST-L training is not retried and asks for no power cycle.
	/// </summary>
	static class Receiver
	{
		public static SimulatedDut Dut
		{
			// A property, so each read returns whatever DUT the bench singleton holds at that
			// moment.
			get { return SimulatedBench.Instance.Dut; }
		}

		public static VFProcedureSubset AddRx(SataSetup setup, string addRxGen, params string[] settings)
		{
			// BringUp(true) must succeed before the SATA set and its Receiver subset are added.
			Assert.True(setup.BringUp(true));
			VFProcedureSubset rx = setup.Product.AddProcedureSet("SATA").AddProcedureSubset("Receiver");
			foreach (string method in new[] { "AddRxProperties", addRxGen })
				Assert.NotEqual(false, typeof(SataProduct).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(setup.Product, new object[] { rx }));
			// These settings come before the caller's, so a caller can override any of them.
			Set(rx.Properties, "Recovery Time=0", "Power Cycle Mode=Never", "Loopback Training Max Retries=0");
			Set(rx.Properties, settings);
			return rx;
		}

		public static VFProcedureSubset AddRxGen1(SataSetup setup, params string[] settings)
		{
			return AddRx(setup, "AddRxGen1", settings);
		}

		public static T Get<T>(this VFProcedureSubset rx, params string[] settings) where T : VFProcedure
		{
			T procedure = rx.AllProcedures.OfType<T>().Single();
			Set(procedure.Properties, settings);
			return procedure;
		}

		public static void Set(IEnumerable<IVFParameter> properties, params string[] settings)
		{
			foreach (string setting in settings)
			{
				string[] parts = setting.Split('=');
				// Split cuts at every '=' and only parts[1] is used, so a value containing '=' is
				// truncated. FromString must accept the text.
				Assert.True(((VFObject)properties.Single(p => p.Name == parts[0])).FromString(parts[1]));
			}
		}

		public static ProcedureResultType Run(SataSetup setup, VFProcedure procedure)
		{
			// The sequencer's return value is dropped; the verdict is read from procedure.Result.
			VFSequenceTarget.Sequencer.Run(setup.Product, procedure);
			return procedure.Result.Value;
		}

		public static IList<Dictionary<string, object>> Rows(VFProcedure procedure)
		{
			// Single requires the procedure to hold exactly one table.
			return procedure.Tables.Values.Single().Rows;
		}

		public static IEnumerable<double> Column(VFProcedure procedure, string column)
		{
			return Rows(procedure).Select(r => Convert.ToDouble(r[column]));
		}
	}

	/// <summary>
	/// Each receiver test passes on the bench's tolerant DUT, then fails on one whose tolerance is
	/// below the spec, with the values where it failed.
	/// </summary>
	public class ReceiverTests
	{
		[Fact]
		public void LogoTest_FailsAtTheJitterFrequenciesTheClockRecoveryDoesNotFollow()
		{
			using (SataSetup setup = new SataSetup())
			{
				ReceiverLogoTest test = Receiver.AddRxGen1(setup).Get<ReceiverLogoTest>("Test Duration=1");
				Assert.Equal(ProcedureResultType.Passed, Receiver.Run(setup, test));
				Assert.Equal(new[] { 5e6, 10e6, 33e6, 62e6 }, Receiver.Column(test, "SJ Frequency"));
				// With Test Duration 1, each row must count at least 1.5e9 / 92160, about 16276
				// frames.
				Assert.All(Receiver.Column(test, "Frames"), f => Assert.True(f >= 1.5e9 / 92160));
				Assert.All(Receiver.Column(test, "Frame Errors"), e => Assert.Equal(0, e));

				Receiver.Dut.JitterToleranceUI = 0.45;
				Assert.Equal(ProcedureResultType.Failed, Receiver.Run(setup, test));
				// At 0.45 UI the DUT still passes 5 MHz but fails the three higher frequencies.
				Assert.Equal(new object[] { true, false, false, false }, Receiver.Rows(test).Select(r => r["Result"]));
				Assert.All(Receiver.Column(test, "Frame Errors").Skip(1), e => Assert.True(e > 0));
			}
		}

		/// <summary>
		/// Each row gives the procedure type and its table, the data-rate deviation, SSC deviation
		/// and SJ frequency the bench must be set to, and a DUT tolerance low enough to fail it.
		/// </summary>
		[Theory]
		[InlineData(typeof(ReceiverDataRateTest), "RSG-05", 350, 0, 62e6, 0.4)]
		[InlineData(typeof(ReceiverDataRateSscTest), "RSG-06", -350, 5000, 62e6, 0.4)]
		[InlineData(typeof(ReceiverConstantParameterStressTest), "1_5G Const Par Rx Test", 0, 0, 10e6, 0.44)]
		public void StressTest_CountsMoreFrameErrorsThanAllowedOnADutBelowTheJitterSpec(Type type, string table, double ppm, double ssc, double sjFrequency, double dutJitterTolerance)
		{
			using (SataSetup setup = new SataSetup())
			{
				VFProcedure test = Receiver.AddRxGen1(setup).AllProcedures.Single(p => p.GetType() == type);
				Receiver.Set(test.Properties.Where(p => p.Name == "Test Duration"), "Test Duration=1");
				Assert.Equal(ProcedureResultType.Passed, Receiver.Run(setup, test));
				SimulatedBench bench = SimulatedBench.Instance;
				Assert.Equal(new[] { ppm, ssc, sjFrequency }, new[] { bench.DataRateDeviationPpm, bench.SscDeviationPpm, bench.SinusoidalJitterFrequency });
				Assert.Equal(0, Receiver.Column(test, "Frame Errors").Single());

				Receiver.Dut.JitterToleranceUI = dutJitterTolerance;
				Assert.Equal(ProcedureResultType.Failed, Receiver.Run(setup, test));
				Dictionary<string, object> row = test.Tables[table].Rows.Single();
				// This table stores Frame Errors as a string, so it is parsed before being
				// compared with the allowed count.
				Assert.True(double.Parse((string)row["Frame Errors"]) > ((VFValue)test.Properties["Number of Allowed Frame Errors"]).Value);
				Assert.Equal(false, row["Result"]);
			}
		}

		[Fact]
		public void DataRateDeviationTolerance_FindsTheDeviationsTheDutPasses()
		{
			using (SataSetup setup = new SataSetup())
			{
				var test = Receiver.AddRxGen1(setup).Get<ReceiverDataRateDeviationTolerance>("Number of Frames=1000", "Min Deviation=-400", "Max Deviation=400");
				Assert.Equal(ProcedureResultType.Passed, Receiver.Run(setup, test));
				Assert.Equal(new[] { -400.0, 400.0 }, new[] { "Min", "Max" }.Select(m => Receiver.Column(test, m + " Passed Data Rate Deviation").Single()));

				Receiver.Dut.DataRateTolerancePpm = 300;
				Assert.Equal(ProcedureResultType.Failed, Receiver.Run(setup, test));
				// With 300 ppm tolerance, the passed range shrinks from ±400 to ±300 and the test
				// fails.
				Assert.Equal(new[] { -300.0, 300.0 }, new[] { "Min", "Max" }.Select(m => Receiver.Column(test, m + " Passed Data Rate Deviation").Single()));
			}
		}

		[Fact]
		public void DifferentialVoltage_FindsTheLowestAmplitudeTheDutReceives()
		{
			using (SataSetup setup = new SataSetup())
			{
				var test = Receiver.AddRxGen1(setup).Get<ReceiverDifferentialVoltage>("Number of Frames=1000", "Start Voltage=0.5", "Voltage Step Size=0.025");
				Assert.Equal(ProcedureResultType.Passed, Receiver.Run(setup, test));
				// Stepping down by 0.025 V from 0.5 V reaches 0.1 V on the tolerant DUT; values
				// are compared to 9 decimal places.
				Assert.Equal(0.1, Receiver.Column(test, "Min Passed Differential Voltage").Single(), 9);

				Receiver.Dut.SensitivityVolt = 0.39;
				Assert.Equal(ProcedureResultType.Failed, Receiver.Run(setup, test));
				Assert.Equal(0.4, Receiver.Column(test, "Min Passed Differential Voltage").Single(), 9);
				// With 0.39 V sensitivity, 0.4 V is the lowest passing step, and the margin is
				// (0.325 − 0.4) / 0.325 × 100, about −23.08.
				Assert.Equal((0.325 - 0.4) / 0.325 * 100, Receiver.Column(test, "Margin").Single(), 9);
			}
		}

		[Fact]
		public void SscTolerance_FindsTheSscDeviationTheDutPassesAtEachFrequency()
		{
			using (SataSetup setup = new SataSetup())
			{
				var test = Receiver.AddRxGen1(setup).Get<ReceiverSscTolerance>("Number of Frames=1000", "SSC Step Size=500", "Number of SSC Frequency Steps=2");
				Assert.Equal(ProcedureResultType.Passed, Receiver.Run(setup, test));
				// Two frequency steps give one row each, at 30 kHz and 33 kHz.
				Assert.Equal(new[] { 30e3, 33e3 }, Receiver.Column(test, "SSC Frequency"));
				Assert.Equal(new[] { 5000.0, 5000.0 }, Receiver.Column(test, "Max Passed Deviation"));

				Receiver.Dut.SscTolerancePpm = 4200;
				Assert.Equal(ProcedureResultType.Failed, Receiver.Run(setup, test));
				Assert.Equal(new[] { 4500.0, 4500.0 }, Receiver.Column(test, "Max Passed Deviation"));
			}
		}

		[Fact]
		public void JitterTolerance_ComparesTheMaxPassedTotalJitterWithTheSpec()
		{
			using (SataSetup setup = new SataSetup())
			{
				// Each list is ';'-separated with one entry per frequency, so both frequencies
				// start at 0.05 and step by 0.05.
				var test = Receiver.AddRxGen1(setup).Get<ReceiverJitterTolerance>("Number of Frames=1000", "Jitter Frequencies=5000000;62000000", "Start Levels=0.05;0.05", "Level Steps=0.05;0.05");
				Assert.Equal(ProcedureResultType.Passed, Receiver.Run(setup, test));
				Assert.Equal(new[] { 5e6, 62e6 }, Receiver.Column(test, "Sinusoidal Jitter Frequency"));
				Assert.All(Receiver.Column(test, "Max Passed Total Jitter"), tj => Assert.True(tj > 0.51));

				Receiver.Dut.JitterToleranceUI = 0.4;
				Assert.Equal(ProcedureResultType.Failed, Receiver.Run(setup, test));
				Assert.Equal(new object[] { false, false }, Receiver.Rows(test).Select(r => r["Result"]));
				Assert.All(Receiver.Column(test, "Max Passed Total Jitter"), tj => Assert.InRange(tj, 0.4, 0.5));
			}
		}

		[Fact]
		public void Abort_DuringTheMeasurementEndsTheTestWithoutResult()
		{
			using (SataSetup setup = new SataSetup())
			{
				ReceiverDataRateTest test = Receiver.AddRxGen1(setup).Get<ReceiverDataRateTest>("Test Duration=6");
				// MaxValue until the abort is sent; if the thread never aborts, the elapsed time
				// is negative and the range check fails.
				DateTime abortRequested = DateTime.MaxValue;
				Thread user = new Thread(() =>
				{
					// The abort waits for the training to succeed and then 1 s more, so it lands
					// inside the 6 s measurement.
					while (!SataSetup.Log(VFLogLevel.Info).Contains("BIST-L training succeeded."))
						Thread.Sleep(50);
					Thread.Sleep(1000);
					abortRequested = DateTime.Now;
					VFSequenceTarget.Sequencer.RequestAbort();
				});
				user.Start();
				// Run returns false when aborted, and must return within 3 s of the request.
				Assert.False(VFSequenceTarget.Sequencer.Run(setup.Product, test));
				Assert.InRange(DateTime.Now - abortRequested, TimeSpan.Zero, TimeSpan.FromSeconds(3));
				Assert.Equal(ProcedureResultType.None, test.Result.Value);
				// An aborted procedure keeps result None and writes no rows.
				Assert.Empty(Receiver.Rows(test));
			}
		}
	}
}
