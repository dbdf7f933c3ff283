using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using TelbeRen.ValiFrame.Base;
using TelbeRen.ValiFrame.Instruments;
using TelbeRen.ValiFrame.Logging;
using TelbeRen.ValiFrame.Sequence;
using TelbeRen.ValiFrame.SerialBusProducts.SataProduct;
using Xunit;
using static TelbeRen.ValiFrame.Base.Services.UserInteraction;

namespace TelbeRen.Tests.Sata
{
	/// <summary>
	/// The 1.5 Gbit/s calibrations as the product's AddCalGen1Procedures creates them (Configure,
	/// which calls it, is refused by the licence), run by the sequencer on the simulated bench.
	/// </summary>
	public class CalibrationTests
	{
		static VFProcedureSubset CalibrationSubset(SataSetup setup)
		{
			VFProcedureSubset calibration = setup.Product.AddProcedureSet("SATA").AddProcedureSubset("Calibration");
			MethodInfo add = typeof(SataProduct).GetMethod("AddCalGen1Procedures", BindingFlags.NonPublic | BindingFlags.Instance);
			// The method must return true; the single subset it adds below the given one holds the
			// calibrations.
			Assert.True((bool)add.Invoke(setup.Product, new object[] { calibration }));
			return calibration.Subsets.Single();
		}

		static T Get<T>(VFProcedureSubset subset, params string[] settings) where T : VFProcedure
		{
			T procedure = subset.Procedures.OfType<T>().Single();
			// Each setting is split at '=' and parsed into the property of that name. Only the
			// text after the first '=' and before any further '=' is applied.
			foreach (string[] setting in settings.Select(s => s.Split('=')))
				((VFObject)procedure.Properties[setting[0]]).FromString(setting[1]);
			return procedure;
		}

		static IEnumerable<double> Column(VFProcedure procedure, string column)
		{
			// Single requires each procedure to have written exactly one table. Values are rounded
			// to 4 places so they compare exactly with literals.
			return procedure.Tables.Values.Single().Rows.Select(r => Math.Round((double)r[column], 4));
		}

		static string CalFile(string table)
		{
			return Path.Combine(VFDirectories.DataRoot, "Calibrations", "SATA", "M8020A", table + ".cal");
		}

		[Fact]
		public void RandomJitter_TableOfTheMeasuredJitterIsSavedReadBackAndSetThrough()
		{
			using (SataSetup setup = new SataSetup())
			{
				Assert.True(setup.BringUp());
				CalibrationRandomJitter rj = Get<CalibrationRandomJitter>(CalibrationSubset(setup), "Jitter Step Size=0.05");
				bool changed = false;
				// Records whether the product announces the new table.
				setup.Product.RjCalChanged += (s, e) => changed = true;

				Assert.True(VFSequenceTarget.Sequencer.Run(setup.Product, rj));

				// 14 sigma of the bench's RJ, sqrt(0.03^2 + (1.1 set)^2), until it passes 0.2 UI.
				Assert.Equal(ProcedureResultType.Passed, rj.Result.Value);
				// For example, setting 0.05 gives sqrt(0.03² + 0.055²) = 0.0626. The fifth row,
				// set to 0.2, gives 0.222, the first value above 0.2 UI, so the table ends with
				// five rows.
				Assert.Equal(new[] { 0.03, 0.0626, 0.114, 0.1677, 0.222 }, Column(rj, "Measured Jitter"));
				Assert.True(changed);
				// Rebuilds the station's tables from the product's table directories, so the
				// checks that follow see the saved table.
				setup.Station.InitCalTables(setup.Product.GetCalTableSubDirectoryWithStandard(false), setup.Product.GetCalTableSubDirectoryWithStandard(true));
				Assert.Contains("Parameter=Data Generator=M8020A", File.ReadAllLines(CalFile("Sata1_RandomJitter")));
				Assert.Equal(5, setup.Station.FrameGenerator.RjCalTable.CountInitial);
				setup.Station.FrameGenerator.SetRandomJitter(0.1, true);
				// Setting 0.1 UI through the generator puts the bench within 0.01 of 0.1 UI.
				Assert.Equal(0.1, SimulatedBench.Instance.RandomJitterUI, 2);
			}
		}

		[Fact]
		public void SinusoidalJitter_RowsPerSetValueAndFrequencyWithRandomJitterFromTheRjTable()
		{
			using (SataSetup setup = new SataSetup())
			{
				Assert.True(setup.BringUp());
				VFProcedureSubset subset = CalibrationSubset(setup);
				CalibrationRandomJitter rj = Get<CalibrationRandomJitter>(subset, "Jitter Step Size=0.05");
				CalibrationSinusoidalJitter sj = Get<CalibrationSinusoidalJitter>(subset, "Max Jitter Frequency=62e6", "Jitter Step Size=0.15", "Random Jitter=0.1");

				Assert.True(VFSequenceTarget.Sequencer.Run(setup.Product, rj, sj));

				// Until every frequency passes 1.2 x 0.27 UI; the modulator loses a little at 62 MHz.
				Assert.Equal(ProcedureResultType.Passed, sj.Result.Value);
				// Sweeps in steps of 0.15 from 0 until every frequency exceeds 1.2 × 0.27 = 0.324
				// UI. At 62 MHz, set 0.3 gives only 0.2984 but set 0.45 gives 0.4476, so there are
				// four rows.
				Assert.Equal(new[] { 0, 0.15, 0.3, 0.45 }, Column(sj, "Set Jitter"));
				Assert.Equal(new[] { 0, 0.1492, 0.2984, 0.4476 }, Column(sj, "Sinusoidal Jitter (62 MHz)"));
				Assert.Equal(new[] { 0, 0.15, 0.3, 0.45 }, Column(sj, "Sinusoidal Jitter (5 MHz)"));
				// The bench is left at the 0.1 UI of random jitter that was set for the sinusoidal
				// calibration.
				Assert.Equal(0.1, SimulatedBench.Instance.RandomJitterUI, 2);
				Assert.Equal(6, File.ReadAllLines(CalFile("Sata1_SinusoidalJitter")).Count(l => l.Split(';').Length == 4));
			}
		}

		[Fact]
		public void DeEmphasis_MeasuredAgainstSetAndTheProductsLimitsFollowTheTable()
		{
			using (SataSetup setup = new SataSetup())
			{
				Assert.True(setup.BringUp());
				setup.Product.UseDeEmphasis.Value = true;
				// The product is set to -12 dB, so the range check after calibration finds it
				// outside the calibrated range.
				setup.Product.DeEmphasis.Value = -12;
				VFProcedureSubset subset = CalibrationSubset(setup);
				CalibrationDeEmphasis de = Get<CalibrationDeEmphasis>(subset, "Start De-Emphasis=-4");
				// Two answers for the dialogs this run raises, consumed in order.
				setup.User.Answers.Enqueue(ResultE.OK);
				setup.User.Answers.Enqueue(ResultE.No);

				Assert.False(VFSequenceTarget.Sequencer.Run(setup.Product, de, Get<CalibrationDifferentialVoltage>(subset)));

				// The bench keeps 95 % of the set de-emphasis; -12 dB is now beyond the table.
				Assert.Equal(ProcedureResultType.Passed, de.Result.Value);
				// Starting at -4 dB, 95 % gives -3.8 dB; the next row, -2 dB, gives -1.9 dB.
				Assert.Equal(new[] { -3.8, -1.9 }, Column(de, "Measured De-Emphasis"));
				Assert.True(File.Exists(CalFile("Sata1_DeEmphasis")));
				// -11.4 dB is 95 % of the -12 dB set on the product.
				Assert.Equal(-11.4, setup.Product.DeEmphasisManager.MinDeEmphasisCalibrated(DataRateE.DataRate1_5G));
				Assert.Contains("Range: '-11.4 dB' to '0 dB'", setup.User.Messages.Single());
				// The run stopped before the voltage calibration, so its result is still None.
				Assert.Equal(ProcedureResultType.None, Get<CalibrationDifferentialVoltage>(subset).Result.Value);
			}
		}

		[Fact]
		public void DifferentialVoltage_EyeHeightInFiveStepsUpToTheStopVoltage()
		{
			using (SataSetup setup = new SataSetup())
			{
				Assert.True(setup.BringUp());
				CalibrationDifferentialVoltage dv = Get<CalibrationDifferentialVoltage>(CalibrationSubset(setup));

				Assert.True(VFSequenceTarget.Sequencer.Run(setup.Product, dv));

				// 92 % of the set amplitude reaches the scope; the stop is 1.1 x 0.6 V scaled by it.
				Assert.Equal(ProcedureResultType.Passed, dv.Result.Value);
				// Five points from 0.2 V up to the stop voltage, 1.1 × 0.6 / 0.92 = 0.7174 V,
				// spaced (0.7174 - 0.2) / 4 = 0.1293 V apart.
				Assert.Equal(new[] { 0.2, 0.3293, 0.4587, 0.588, 0.7174 }, Column(dv, "Set Voltage"));
				// Each measured value is 0.92 × the set value; for example, 0.3293 × 0.92 = 0.303.
				Assert.Equal(new[] { 0.184, 0.303, 0.422, 0.541, 0.66 }, Column(dv, "Measured Voltage"));
				Assert.Contains("Max Measured Voltage = 1.104 V", SataSetup.Log(VFLogLevel.Info));
				Assert.True(File.Exists(CalFile("Sata1_DiffVoltage")));
			}
		}

		[Fact]
		public void InterSymbolInterference_StaticIsInSpecOnlyWithTheVariableChannelCalibrated()
		{
			using (SataSetup setup = new SataSetup("Use variable ISI channel=True"))
			{
				Assert.True(setup.BringUp());
				VFProcedureSubset subset = CalibrationSubset(setup);
				CalibrationStaticInterSymbolInterference isi = Get<CalibrationStaticInterSymbolInterference>(subset);
				CalibrationVariableInterSymbolInterference channel = Get<CalibrationVariableInterSymbolInterference>(subset);

				// Run alone first: without the variable channel calibrated, static ISI measures
				// 73.5 mUI and fails.
				VFSequenceTarget.Sequencer.Run(setup.Product, isi);
				Assert.Equal(ProcedureResultType.Failed, isi.Result.Value);
				Assert.Contains(SataSetup.Log(VFLogLevel.Critical), m => m.EndsWith("Measured: 73.5 mUI."));

				// With the channel calibrated first in the same run, static ISI passes.
				Assert.True(VFSequenceTarget.Sequencer.Run(setup.Product, channel, isi));

				// The channel spreads 15 % of 100 ps at 0 % and 100 ps at 100 %.
				Assert.Equal(ProcedureResultType.Passed, channel.Result.Value);
				// Set ISI runs from 20 % to 100 % in steps of 10 %, nine rows.
				Assert.Equal(Enumerable.Range(2, 9).Select(i => i * 10.0), Column(channel, "Set ISI"));
				Assert.Equal(0.15, Column(channel, "Measured ISI").Last());
				Assert.Equal(ProcedureResultType.Passed, isi.Result.Value);
				Assert.Equal(0.06, Column(isi, "Measured ISI").Single());
				Assert.Contains("Parameter=Test Pattern=FCOMP", File.ReadAllLines(CalFile("Sata1_StaticIsi")));
				Assert.Contains("ISI Channel", setup.Station.FrameGenerator.VariableIsiCalTable.Parameters.Keys);
			}
		}

		[Fact]
		public void ConnectionDialogCancelled_AbortsTheRunWithTheOutputsOn()
		{
			using (SataSetup setup = new SataSetup())
			{
				Assert.True(setup.BringUp());
				VFProcedureSubset subset = CalibrationSubset(setup);
				CalibrationRandomJitter rj = Get<CalibrationRandomJitter>(subset);
				// Cancel answers the connection dialog that opens at the start of the run.
				setup.User.Answers.Enqueue(ResultE.Cancel);

				Assert.False(VFSequenceTarget.Sequencer.Run(setup.Product, rj, Get<CalibrationSinusoidalJitter>(subset)));

				// The connection dialog is named after the calibration, its data rate and the
				// generator.
				Assert.Equal("Calibration 1.5 GBit/s M8020A", setup.User.Connections.Single().Name);
				Assert.Contains("Procedure aborted by user.", SataSetup.Log(VFLogLevel.Critical));
				// The abort comes before any measurement: there is no result, the RJ table is
				// empty, and the bench outputs are still on.
				Assert.Equal(ProcedureResultType.None, rj.Result.Value);
				Assert.Equal(0, setup.Station.FrameGenerator.RjCalTable.Count);
				Assert.True(SimulatedBench.Instance.OutputsEnabled);
			}
		}

		[Fact]
		public void MissingCalibration_AsksOnceWhetherToStartTheReceiverTests()
		{
			using (SataSetup setup = new SataSetup())
			{
				Assert.True(setup.BringUp());
				VFProcedureSubset subset = setup.Product.AddProcedureSet("Receiver");
				ReceiverDataRateTest first = new ReceiverDataRateTest(3000005, DataRateE.DataRate1_5G);
				ReceiverDifferentialVoltage second = new ReceiverDifferentialVoltage(3000022, DataRateE.DataRate1_5G);
				Assert.True(subset.AddProcedure(first) && subset.AddProcedure(second));
				// No answers the single start-anyway question and Cancel answers the one
				// connection dialog, in that order.
				setup.User.Answers.Enqueue(ResultE.No);
				setup.User.Answers.Enqueue(ResultE.Cancel);

				VFSequenceTarget.Sequencer.Run(setup.Product, first, second);

				Assert.EndsWith("Start procedure anyway?" + Environment.NewLine, setup.User.Messages.Single());
				Assert.Contains(" - Sata1_RandomJitter", setup.User.Messages.Single());
				// Both procedures log the empty tables, but the user is asked only once during the
				// run.
				Assert.Equal(2, SataSetup.Log(VFLogLevel.Critical).Count(m => m.StartsWith("The following calibration tables are empty")));
				Assert.Single(setup.User.Connections);
			}
		}
	}
}
