/*
 * Runs one receiver stress measurement with the data rate offset (default +350 ppm), with the
 * configured random and sinusoidal jitter applied. The test counts frame errors for a fixed time
 * and passes when the count does not exceed the allowed number. OnCreate builds the settings and,
 * as its last step, attaches two change handlers. Init recomputes total jitter, prepares the
 * results table and calls SetDutInBistL. Step applies the jitter, measures, records errors and
 * frames, and sets the result. The handlers keep the sinusoidal and total jitter limits consistent
 * with the current SJ frequency and random jitter.
 */
using System;
using TelbeRen.ValiFrame.Base;
using TelbeRen.ValiFrame.Base.Services;
using static TelbeRen.ValiFrame.Base.Services.UserInteraction;
using TelbeRen.ValiFrame.Sequence;

namespace TelbeRen.ValiFrame.SerialBusProducts.SataProduct
{
	public class ReceiverDataRateTest : ReceiverProcedure
	{
		/// <summary>
		/// Upper bound on frame errors per measurement; only a strictly greater count fails, so the
		/// default 0 fails on any error.
		/// </summary>
		private VFValue m_AllowedFrameErrors;
		private VFValue m_IntegrationTime;
		private VFValue m_SJFrequency;
		private VFValue m_SinusoidalJitter;
		private VFValue m_TotalJitter;

		public ReceiverDataRateTest(int procedureID, DataRateE sataDataRate)
			: base(procedureID, sataDataRate)
		{
			Name = "RSG-05 Receiver Stress Test at +350 ppm";
			Description = "RSG-05: Receiver Stress Test at Datarate +350 ppm (informative).";
			TableName = "RSG-05";
		}

		public override bool OnCreate()
		{
			if (!base.OnCreate())
				return false;

			m_AllowedFrameErrors = new VFValue("Number of Allowed Frame Errors", 0, 0, 1000, UnitType.Count);
			Properties.Add(m_AllowedFrameErrors, "The number of allowed Frame Errors within one Frame Error Measurement. If the number of frame errors during a Frame Error Measurement is greater than the Allowed Frame Errors, the current Frame Error Measurement is failed.");

			// Duration in seconds, from 1 to 3600, that Step passes to
			// MeasureFrameErrorRateForTimeInSeconds.
			m_IntegrationTime = new VFValue("Test Duration", 1, 1, 3600, UnitType.Second);
			Properties.Add(m_IntegrationTime, "The duration of the Frame Error Measurement.");

			m_SJFrequency = new VFValue("SJ Frequency", 62e6, 100e3, MaxSJFrequency, UnitType.Hertz);
			Properties.Add(m_SJFrequency, "The frequency of the sinusoidal jitter component.");
			m_SJFrequency.Category = SataProcedure.CategoryDataGenerator;

			// The initial limit uses the largest allowed random jitter; the handlers later
			// recompute it from the current random jitter value.
			m_SinusoidalJitter = new VFValue("Sinusoidal Jitter", m_SinusoidalJitterSpec.MaxAbsolute.Value, 0.1, GetMaxSJ(m_SJFrequency.Value, m_RandomJitter.MaxLimit), UnitType.UnitInterval);
			Properties.Add(m_SinusoidalJitter, "The amount of sinusoidal jitter added to the test signal.");
			m_SinusoidalJitter.Category = SataProcedure.CategoryDataGenerator;

			// Total jitter is not added to Properties. It is derived as SJ + RJ + ISI, and its
			// limit is the sum of the component limits.
			m_TotalJitter = new VFValue("Total Jitter", m_TotalJitterSpec.CenterAbsolute.Value, 0.1, m_SinusoidalJitter.MaxLimit + m_RandomJitter.MaxLimit + IsiLevelUI, UnitType.UnitInterval);
			m_TotalJitter.Category = SataProcedure.CategoryDataGenerator;

			m_DataRateDeviation.SetValueAndDefault(350);
			Properties.Add(m_DataRateDeviation, "Specifies deviation from the current data rate. Default is +350 ppm.");

			Properties.Add(m_SscDeviation, "Specifies the maximum deviation from the current data rate towards lower frequencies. SATA specification is from 0 to 5000 ppm. Default is 0.");

			Properties.Add(m_SscFrequency, "SSC frequency. Default is 33 kHz.");

			// Must follow every Properties.Add so that each property still lacking a category
			// lands in the category named after this test.
			foreach (var prop in Properties)
			{
				if (string.IsNullOrEmpty(prop.Category))
					prop.Category = CategoryPrefixSpecificTest + Name;
			}

			// Attached only after all values exist, because the handlers read and write
			// m_SinusoidalJitter and m_TotalJitter.
			m_SJFrequency.ValueChanged += OnJitterFrequencyChanged;
			m_RandomJitter.ValueChanged += OnRandomJitterChanged;

			return true;
		}

		protected override bool Init()
		{
			if (!base.Init())
				return false;

			if (Abort)
				return true;

			// Recomputed on each Init because the components may have been edited; for example, SJ
			// 0.3 + RJ 0.2 + ISI 0.1 gives 0.6 UI.
			m_TotalJitter.Value = m_SinusoidalJitter.Value + m_RandomJitter.Value + IsiLevelUI;

			InitGraphTable();

			// If SetDutInBistL fails, Init logs a critical message and returns false.
			if (!SetDutInBistL())
			{
				Log.Critical("Could not receive frames");
				return false;
			}

			return true;
		}

		protected override void AddGraphTableDetails()
		{
			m_GraphTable.AddParameter(m_TotalJitter.Name, m_TotalJitter.ToString());
			// ISI is shown in mUI with no decimals; for example, 0.1 UI becomes "100 mUI".
			m_GraphTable.AddParameter("ISI", (IsiLevelUI * 1000).ToString("###0") + " mUI");

			m_GraphTable.AddFurtherColumn("Frame Errors", 10, false);
			m_GraphTable.AddFurtherColumn("Frames", 10, false);
		}

		protected override bool Step(VFSequenceStepInfo stepInfo)
		{
			if (!base.Step(stepInfo))
				return false;

			if (Abort)
				return true;

			// Both jitter components are applied on every Step, just before the measurement.
			SetRandomJitter(m_RandomJitter.Value);

			SetSinusoidalJitter(m_SinusoidalJitter.Value, m_SJFrequency.Value);

			var result = MeasureFrameErrorRateForTimeInSeconds(m_IntegrationTime.Value);

			// When no frames arrive, the error count is forced to the maximum so the comparison
			// below fails instead of passing on zero errors.
			if (result.ReceivedCounter == 0)
				result.ErrorCounter = double.MaxValue;

			// An abort during the measurement skips recording any result.
			if (Abort)
				return true;

			AddEntry(m_TableName, "Frame Errors", result.ErrorCounter.ToString());
			AddEntry(m_TableName, "Frames", result.ReceivedCounter.ToString());

			// The comparison is strict: with 5 allowed errors, a count of 5 passes and 6 fails.
			if (result.ErrorCounter > m_AllowedFrameErrors.Value)
			{
				AddResult(m_TableName, false);

				Result.Value = ProcedureResultType.Failed;
			}
			else
			{
				AddResult(m_TableName, true);

				Result.Value = ProcedureResultType.Passed;
			}

			return true;
		}

		/// <summary>
		/// Ignores frequencies outside their limits. Otherwise it recomputes the SJ limit from the
		/// current random jitter and derives the total jitter limit from it.
		/// </summary>
		private void OnJitterFrequencyChanged(object src, EventArgs args)
		{
			if (!m_SJFrequency.CheckLimits())
				return;

			m_SinusoidalJitter.MaxLimit = GetMaxSJ(m_SJFrequency.Value, m_RandomJitter.Value);

			m_TotalJitter.MaxLimit = m_SinusoidalJitter.MaxLimit + m_RandomJitter.Value + IsiLevelUI;

			// The SJ value is clipped only when it exceeds the new limit. The user is told, and
			// total jitter is recomputed from the clipped value.
			if (m_SinusoidalJitter.Value > m_SinusoidalJitter.MaxLimit)
			{
				UserInteraction.ShowMessage("The changed SJ Frequency (" + m_SJFrequency + ") resulted in a change of the Sinusoidal Jitter max level to " + (m_SinusoidalJitter.MaxLimit * 1000).ToString() +
					" mUI.\nSinusoidal Jitter has been clipped to that amount.", "Sinusoidal Jitter value changed", OptionsE.OK, IconE.Exclamation);

				m_SinusoidalJitter.Value = m_SinusoidalJitter.MaxLimit;
				m_TotalJitter.Value = m_SinusoidalJitter.Value + m_RandomJitter.Value + IsiLevelUI;
			}
		}

		/// <summary>
		/// Same recomputation and clipping as the frequency handler, triggered by a random jitter
		/// change.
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
