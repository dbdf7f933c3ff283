/*
 * Finds the lowest differential voltage at which the DUT still receives frames within the allowed
 * error count. A linear search steps the amplitude from a start voltage toward a stop voltage.
 * OnCreate replaces the single voltage setting with start, stop and step settings and binds a
 * VFSearch to TestDiffVoltage. Init clamps start and stop to MaxDiffVoltage, applies jitter once
 * and initializes the search. Each Step advances the search by one point and requests another Step
 * until the sweep ends. The final Step compares the last passed voltage with the spec minimum and
 * records the margin. Jitter limits are maintained by the same two handlers as the fixed-rate
 * test.
 */
using System;
using System.Threading;
using TelbeRen.ValiFrame.Base;
using TelbeRen.ValiFrame.Base.Services;
using static TelbeRen.ValiFrame.Base.Services.UserInteraction;
using TelbeRen.ValiFrame.Instruments;
using TelbeRen.ValiFrame.Sequence;

namespace TelbeRen.ValiFrame.SerialBusProducts.SataProduct
{
	class ReceiverDifferentialVoltage : ReceiverProcedure
	{
		/// <summary>
		/// Default of 1: a single frame error still passes, and only more than one fails a voltage
		/// point.
		/// </summary>
		private VFValue m_AllowedFrameErrors;
		/// <summary>
		/// Frames counted at each voltage point, from 1000 to 1e9.
		/// </summary>
		private VFValue m_NoOfFrames;
		private VFValue m_StartVoltage;
		private VFValue m_StopVoltage;
		private VFValue m_VoltageStep;

		private VFValue m_SJFrequency;
		private VFValue m_SinusoidalJitter;
		private VFValue m_TotalJitter;

		private VFSearch m_Search;

		public ReceiverDifferentialVoltage(int procedureID, DataRateE sataDataRate)
			: base(procedureID, sataDataRate)
		{
			Name = DataRateString + " Rcvr Sensitivity";
			TableName = DataRateStringWithoutSpecialChar + " Rcvr Sensitivity";
			Description = "Determine the differential voltage threshold where DUT starts to produce errors or detects squelch.";
		}

		public override bool OnCreate()
		{
			if (!base.OnCreate())
				return false;

			m_AllowedFrameErrors = new VFValue("Number of Allowed Frame Errors", 1, 0, 1000, UnitType.Count);
			Properties.Add(m_AllowedFrameErrors, "The number of allowed Frame Errors within one Frame Error Measurement. If the number of frame errors " +
				"during a Frame Error Measurement is greater than the Allowed Frame Errors, the current Frame Error Measurement is failed");

			m_NoOfFrames = new VFValue("Number of Frames", 5000, 1000, 1.0e9, UnitType.Count);
			Properties.Add(m_NoOfFrames, "The number of frames used for one Frame Error Measurement.");

			// The voltage is driven by the search instead of being user-set; Init seeds it with
			// the start voltage.
			Properties.Remove(m_DiffVoltage);

			m_StartVoltage = new VFValue("Start Voltage", m_DiffVoltageSpec.MinAbsolute.Value, 0.1, MaxDiffVoltage, UnitType.Voltage);
			Properties.Add(m_StartVoltage, "The Start Voltage for the first Frame Error Measurement. If the DUT fails at this voltage please increase the Start Voltage.");

			m_StopVoltage = new VFValue("Stop Voltage", 0.1, 0.01, MaxDiffVoltage, UnitType.Voltage);
			Properties.Add(m_StopVoltage, "The Voltage where the test is aborted when no Frame Error Measurement failed so far.");

			m_VoltageStep = new VFValue("Voltage Step Size", 0.005, 0.001, 5e-2, UnitType.Voltage);
			Properties.Add(m_VoltageStep, "The Voltage Step for the next voltage. At each step the Voltage is decreased by the Voltage Step.");

			m_SJFrequency = new VFValue("SJ Frequency", 1e7, 1e6, MaxSJFrequency, UnitType.Hertz);
			Properties.Add(m_SJFrequency, "The frequency of the sinusoidal jitter component.");
			m_SJFrequency.Category = SataProcedure.CategoryDataGenerator;

			m_SinusoidalJitter = new VFValue("Sinusoidal Jitter", m_SinusoidalJitterSpec.MaxAbsolute.Value, 0.1, GetMaxSJ(m_SJFrequency.Value, m_RandomJitter.MaxLimit), UnitType.UnitInterval);
			Properties.Add(m_SinusoidalJitter, "The amount of sinusoidal jitter added to the test signal.");
			m_SinusoidalJitter.Category = SataProcedure.CategoryDataGenerator;

			m_TotalJitter = new VFValue("Total Jitter", m_TotalJitterSpec.CenterAbsolute.Value, 0.1, m_SinusoidalJitter.MaxLimit + m_RandomJitter.MaxLimit + IsiLevelUI, UnitType.UnitInterval);
			m_TotalJitter.Category = SataProcedure.CategoryDataGenerator;

			m_DataRateDeviation.SetValueAndDefault(0);
			Properties.Add(m_DataRateDeviation, "Specifies deviation from the current data rate, SATA specification is +-350 ppm.");

			Properties.Add(m_SscDeviation, "Specifies the maximum deviation from the current data rate towards lower frequencies. SATA specification is from 0 to 5000 ppm. Default is 0 ppm.");

			Properties.Add(m_SscFrequency, "SSC frequency. SATA specification is from 30 to 33 kHz.");

			foreach (var prop in Properties)
			{
				if (string.IsNullOrEmpty(prop.Category))
					prop.Category = CategoryPrefixSpecificTest + Name;
			}

			// The linear search calls TestDiffVoltage at each voltage point it visits.
			m_Search = new VFSearch(AlgorithmE.LinearSearch, this, "Differential Voltage", UnitType.Voltage);
			m_Search.TestFunction = TestDiffVoltage;
			
			m_SJFrequency.ValueChanged += OnJitterFrequencyChanged;
			m_RandomJitter.ValueChanged += OnRandomJitterChanged;

			return true;
		}

		protected override bool Init()
		{
			// Done before base.Init so that the base initialization already sees the start
			// voltage.
			m_DiffVoltage.Value = m_StartVoltage.Value;

			if (!base.Init())
				return false;

			if (Abort)
				return true;

			m_TotalJitter.Value = m_SinusoidalJitter.Value + m_RandomJitter.Value + IsiLevelUI;

			// MaxDiffVoltage is reread at every Init. A start above it is clamped down; for
			// example, a 1.0 V start with a 0.8 V maximum becomes 0.8 V.
			m_StartVoltage.MaxLimit = MaxDiffVoltage;

			if (!m_StartVoltage.CheckMaxLimit())
				m_StartVoltage.Value = m_StartVoltage.MaxLimit;


			m_StopVoltage.MaxLimit = MaxDiffVoltage;

			if (!m_StopVoltage.CheckMaxLimit())
				m_StopVoltage.Value = m_StopVoltage.MaxLimit;

			// Jitter is applied once for the whole sweep, not per voltage point.
			SetRandomJitter(m_RandomJitter.Value);

			SetSinusoidalJitter(m_SinusoidalJitter.Value, m_SJFrequency.Value);

			// StepParameterE.StepSize makes the third argument a voltage increment rather than a
			// point count.
			m_Search.Initialize(m_StartVoltage.Value, m_StopVoltage.Value, m_VoltageStep.Value, StepParameterE.StepSize);

			InitGraphTable();

			if (!SetDutInBistL())
			{
				Log.Critical("Could not receive frames");
				return false;
			}

			return true;
		}

		protected override void AddGraphTableDetails()
		{
			m_GraphTable.AddFurtherColumn("Min Passed Differential Voltage", UnitType.Voltage, -3, 0, 9, false);
			m_GraphTable.AddFurtherColumn("Min Spec", UnitType.Voltage, -3, 0, 9, false);
			m_GraphTable.AddFurtherColumn("Margin", UnitType.Percentage, 0, 1, 9, false);

			m_GraphTable.AddParameter(m_DiffVoltageSpec.Description, true);

			m_GraphTable.AddParameter(m_TotalJitter.Name, m_TotalJitter.ToString());
			m_GraphTable.AddParameter("ISI", (IsiLevelUI * 1000).ToString("###0") + " mUI");

		}

		protected override bool Step(VFSequenceStepInfo stepInfo)
		{
			if (!base.Step(stepInfo))
				return false;

			if (Abort)
				return true;

			// Returns true while points remain, and FireNextStepRequest schedules the next Step.
			// The sweep therefore spans many Step calls, and the verdict comes only on the last
			// one.
			if (m_Search.Step())
			{
				FireNextStepRequest();
			}
			else
			{
				var lastPassedDiffVoltage = (Y1Lane)m_Search.LastPassedValue;

				// The test passes when the DUT still worked at or below the spec minimum voltage.
				if (lastPassedDiffVoltage.YValue <= m_DiffVoltageSpec.MinAbsolute.Value)
				{
					AddResult(m_TableName, true);

					Result.Value = ProcedureResultType.Passed;
				}
				else
				{
					AddResult(m_TableName, false);

					Result.Value = ProcedureResultType.Failed;
				}

				AddEntry(TableName, "Min Passed Differential Voltage", lastPassedDiffVoltage.YValue);

				AddEntry(TableName, "Min Spec", m_DiffVoltageSpec.MinAbsolute);

				// The margin is in percent: a spec of 0.2 V and a last pass at 0.15 V give (0.2 −
				// 0.15) / 0.2 × 100 = 25. It is negative when the DUT needed more than the spec.
				AddEntry(TableName, "Margin", ((m_DiffVoltageSpec.MinAbsolute.Value - lastPassedDiffVoltage.YValue) /
					m_DiffVoltageSpec.MinAbsolute.Value) * 100);
			}

			return true;
		}

		private ITestPointResult TestDiffVoltage(ITestPointY voltage)
		{
			SetDifferentialAmplitude(((Y1Lane)voltage).YValue);

			ErrorRatioMeasurementResult result = MeasureFrameErrorRateForNumFrames(m_NoOfFrames.Value);

			TestPointResult1Lane resultValue = new TestPointResult1Lane();

			// A point with no frames received fails even if its error count is within the limit.
			if (result.ErrorCounter > m_AllowedFrameErrors.Value || result.ReceivedCounter == 0)
				resultValue.Result = false;
			else
				resultValue.Result = true;

			return resultValue;
		}

		/// <summary>
		/// Simulated run: each point waits 750 ms and reports no errors down to one step below the
		/// spec minimum. Below that, half the frames are in error, so the simulated sweep ends near
		/// the spec.
		/// </summary>
		protected override ErrorRatioMeasurementResult GetSimulatedErrorRate()
		{
			Thread.Sleep(750);

			if (DiffVoltage >= m_DiffVoltageSpec.MinAbsolute.Value - m_VoltageStep.Value)
				return new ErrorRatioMeasurementResult { ErrorCounter = 0, ReceivedCounter = 1e6 };

			return new ErrorRatioMeasurementResult { ErrorCounter = 500000, ReceivedCounter = 1e6 };
		}

		/// <summary>
		/// Ignores out-of-limit frequencies. Otherwise it recomputes the SJ and total jitter limits
		/// from the current random jitter and clips SJ, notifying the user, when it exceeds the new
		/// limit.
		/// </summary>
		private void OnJitterFrequencyChanged(object src, EventArgs args)
		{
			if (!m_SJFrequency.CheckLimits())
				return;

			m_SinusoidalJitter.MaxLimit = GetMaxSJ(m_SJFrequency.Value, m_RandomJitter.Value);

			m_TotalJitter.MaxLimit = m_SinusoidalJitter.MaxLimit + m_RandomJitter.Value + IsiLevelUI;

			if (m_SinusoidalJitter.Value > m_SinusoidalJitter.MaxLimit)
			{
				UserInteraction.ShowMessage("The changed SJ Frequency (" + m_SJFrequency + ") resulted in a change of the Sinusoidal Jitter max level to " + (m_SinusoidalJitter.MaxLimit * 1000).ToString() +
					" mUI.\nSinusoidal Jitter has been clipped to that amount.", "Sinusoidal Jitter value changed", OptionsE.OK, IconE.Exclamation);

				m_SinusoidalJitter.Value = m_SinusoidalJitter.MaxLimit;
				m_TotalJitter.Value = m_SinusoidalJitter.Value + m_RandomJitter.Value + IsiLevelUI;
			}
		}

		/// <summary>
		/// Same recomputation and clipping, triggered by a random jitter change. The updated SJ
		/// value reaches the hardware only at the next Init.
		/// </summary>
		private void OnRandomJitterChanged(object src, EventArgs args)
		{
			if (!m_RandomJitter.CheckLimits())
				return;

			m_SinusoidalJitter.MaxLimit = GetMaxSJ(m_SJFrequency.Value, m_RandomJitter.Value);

			m_TotalJitter.MaxLimit = m_SinusoidalJitter.MaxLimit + m_RandomJitter.Value + IsiLevelUI;

			if (m_SinusoidalJitter.Value > m_SinusoidalJitter.MaxLimit)
			{
				UserInteraction.ShowMessage("The changed Random Jitter value (" + m_RandomJitter + ") resulted in a change of the Sinusoidal Jitter max level to " + (m_SinusoidalJitter.MaxLimit * 1000).ToString() +
					" mUI.\nSinusoidal Jitter has been clipped to that amount.", "Sinusoidal Jitter value changed", OptionsE.OK, IconE.Exclamation);

				m_SinusoidalJitter.Value = m_SinusoidalJitter.MaxLimit;
				m_TotalJitter.Value = m_SinusoidalJitter.Value + m_RandomJitter.Value + IsiLevelUI;
			}
		}
	}
}
