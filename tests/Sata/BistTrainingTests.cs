using System.IO;
using System.Linq;
using TelbeRen.ValiFrame.Base;
using TelbeRen.ValiFrame.Logging;
using TelbeRen.ValiFrame.Sequence;
using TelbeRen.ValiFrame.SerialBusProducts.SataProduct;
using Xunit;

namespace TelbeRen.Tests.Sata
{
	public class BistTrainingTests
	{
		/// <summary>
		/// Always prompts before training even if the device does not need it. OnlyOnRetry prompts
		/// only after a failed attempt, which the device forces when it needs a power cycle. Both
		/// modes end with exactly one prompt and one power cycle.
		/// </summary>
		[Theory]
		[InlineData(PowerCycleModeE.Always, false)]
		[InlineData(PowerCycleModeE.OnlyOnRetry, true)]
		public void BistTraining_AsksTheUserToPowerCycleTheDut(PowerCycleModeE mode, bool dutNeedsPowerCycle)
		{
			using (SataSetup setup = new SataSetup())
			{
				VFProcedureSubset rx = Receiver.AddRxGen1(setup, "Power Cycle Mode=" + mode, "Loopback Training Max Retries=1", "Power Cycle Settling Time=1");
				Receiver.Dut.NeedsPowerCycle = dutNeedsPowerCycle;
				// Answers the prompt by switching the simulated device off and then on, which
				// counts as one power cycle.
				setup.User.OnMessage = m =>
				{
					if (m.StartsWith("Please power cycle the Device now"))
					{
						Receiver.Dut.SetPower(false);
						Receiver.Dut.SetPower(true);
					}
				};
				Assert.Equal(ProcedureResultType.Passed, Receiver.Run(setup, rx.Get<ReceiverDataRateTest>()));
				Assert.Single(setup.User.Messages, m => m.StartsWith("Please power cycle"));
				Assert.Equal(1, Receiver.Dut.PowerCycles);
				Assert.Contains("BIST-L training succeeded.", SataSetup.Log(VFLogLevel.Info));
			}
		}

		[Fact]
		public void RetrainDut_CancelsTheLogoTestWhenTheDutCannotBeTrainedWithoutPowerCycle()
		{
			using (SataSetup setup = new SataSetup())
			{
				ReceiverLogoTest test = Receiver.AddRxGen1(setup).Get<ReceiverLogoTest>("Test Duration=1");
				Receiver.Dut.NeedsPowerCycle = true;
				// Retraining during the logo test does not prompt for a power cycle, so a device
				// that needs one cannot be retrained. The test is canceled before it writes any
				// row.
				Assert.Equal(ProcedureResultType.Canceled, Receiver.Run(setup, test));
				Assert.Empty(Receiver.Rows(test));
				Assert.DoesNotContain(setup.User.Messages, m => m.StartsWith("Please power cycle"));
				Assert.Contains("DUT out of BIST-L, re-training failed. Test canceled.", SataSetup.Log(VFLogLevel.Critical));
			}
		}

		[Fact]
		public void BistTraining_PlaysTheCustomActivationSequenceFromItsFolder()
		{
			using (SataSetup setup = new SataSetup())
			{
				VFProcedureSubset rx = Receiver.AddRxGen1(setup);
				setup.Product.BistActivationSequence.Value = BistActivationSequenceE.Custom;
				string folder = setup.Product.CustomBistActivationSequenceFolder.Value;
				Directory.CreateDirectory(folder);
				// FirstDataBlock=6 marks the block where pattern data starts. It is expected to
				// reach both the product's BERT setting and the generator's sequencer state.
				File.WriteAllText(Path.Combine(folder, "M8020A.seq"), "Block 1: Loop Idle until break\nBlock 2: COMINIT\nBlock 3: COMWAKE\nBlock 4: Speed negotiation\nBlock 5: BIST activation\nBlock 6: Loop [Pattern]\nFirstDataBlock=6\n");
				Assert.Equal(ProcedureResultType.Passed, Receiver.Run(setup, rx.Get<ReceiverDataRateTest>()));
				Assert.Equal(6, setup.Product.Bert.FirstDataBlockNo);
				Assert.Equal(6, setup.Station.FrameGenerator.GetSequencerState());
			}
		}
	}
}
