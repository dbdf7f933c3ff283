// Stand-in for the ValiFrame sequencer: procedures, procedure subsets and the sequencer that
// runs them (OnCreate when added, then per run Init, Step while a next step is requested, and
// CleanUp; abort ends a run early).
using System;
using System.Collections.Generic;
using System.Linq;
using TelbeRen.ValiFrame.Base;
using TelbeRen.ValiFrame.Data;
using TelbeRen.ValiFrame.Instruments;
using TelbeRen.ValiFrame.Logging;

namespace TelbeRen.ValiFrame.Sequence
{
	public enum ProcedureResultType
	{
		None,
		Passed,
		Failed,
		Canceled
	}

	public class VFSequenceStepInfo
	{
		public VFSequenceStepInfo(int stepIndex)
		{
			StepIndex = stepIndex;
		}

		public int StepIndex { get; private set; }
	}

	/// <summary>
	/// A node of the product's procedure tree: procedures and further subsets, with the settings
	/// that apply to them.
	/// </summary>
	public class VFProcedureSubset
	{
		readonly List<VFProcedureSubset> m_Subsets = new List<VFProcedureSubset>();
		readonly List<VFProcedure> m_Procedures = new List<VFProcedure>();
		VFProduct m_Product;

		public VFProcedureSubset(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }

		public VFProcedureSubset Parent { get; private set; }

		public VFProperties Properties { get; } = new VFProperties();

		public VFProduct Product
		{
			get { return Parent != null ? Parent.Product : m_Product; }
			internal set { m_Product = value; }
		}

		public IList<VFProcedureSubset> Subsets
		{
			get { return m_Subsets; }
		}

		public IList<VFProcedure> Procedures
		{
			get { return m_Procedures; }
		}

		public VFProcedureSubset AddProcedureSubset(string name)
		{
			VFProcedureSubset subset = new VFProcedureSubset(name);
			AddProcedureSubset(subset);
			return subset;
		}

		public void AddProcedureSubset(VFProcedureSubset subset)
		{
			subset.Parent = this;
			m_Subsets.Add(subset);
		}

		/// <summary>
		/// Creates the procedure in this subset; false when its OnCreate fails, and the procedure
		/// is then not added.
		/// </summary>
		public bool AddProcedure(VFProcedure procedure)
		{
			procedure.Parent = this;
			if (!procedure.OnCreate())
				return false;
			m_Procedures.Add(procedure);
			return true;
		}

		/// <summary>
		/// All procedures below this subset, in tree order.
		/// </summary>
		public IEnumerable<VFProcedure> AllProcedures
		{
			get { return m_Procedures.Concat(m_Subsets.SelectMany(s => s.AllProcedures)); }
		}
	}

	public class VFProcedure : IVFComponentClass
	{
		protected VFGraphTable m_GraphTable;

		protected string m_TableName;

		protected VFParameter<DateTime> m_LastCalibrationDate = new VFParameter<DateTime>("Last Calibration", DateTime.MinValue);

		readonly Dictionary<string, VFGraphTable> m_Tables = new Dictionary<string, VFGraphTable>();
		IVFInstrument[] m_RequiredInstruments = new IVFInstrument[0];
		bool m_AbortRequested;

		public VFProcedure(int procedureID)
		{
			ProcedureID = procedureID;
			Result = new VFEnum<ProcedureResultType>("Result", ProcedureResultType.None);
		}

		public int ProcedureID { get; private set; }

		public string Name { get; set; }

		public string Description { get; set; }

		public string TableName
		{
			get { return m_TableName; }
			set { m_TableName = value; }
		}

		/// <summary>
		/// What the procedure is doing now, as the sequencer shows it.
		/// </summary>
		public string StepMessage { get; set; }

		public VFEnum<ProcedureResultType> Result { get; private set; }

		public VFProperties Properties { get; } = new VFProperties();

		public VFProcedureSubset Parent { get; set; }

		public VFProduct Product
		{
			get { return Parent == null ? null : Parent.Product; }
		}

		public VFStation Station
		{
			get { return Product == null ? null : Product.Station; }
		}

		public VFLogger Log
		{
			get { return VFLogger.Instance; }
		}

		/// <summary>
		/// Set when the procedure asked for an abort or the sequencer is aborting.
		/// </summary>
		public bool Abort
		{
			get { return m_AbortRequested || VFSequenceTarget.Sequencer.AbortInProgress; }
		}

		/// <summary>
		/// The procedure runs without instruments: its generator does not connect.
		/// </summary>
		public bool Offline
		{
			get { return m_RequiredInstruments.Any(i => i != null && i.DoNotConnect); }
		}

		public virtual bool IsCalibration
		{
			get { return false; }
		}

		public IEnumerable<IVFInstrument> RequiredInstruments
		{
			get { return m_RequiredInstruments; }
		}

		public IDictionary<string, VFGraphTable> Tables
		{
			get { return m_Tables; }
		}

		internal bool NextStepRequested { get; set; }

		public virtual bool OnCreate()
		{
			return true;
		}

		public virtual bool OnDispose()
		{
			return true;
		}

		public virtual string GetConnectionName()
		{
			return "No Connection";
		}

		protected virtual bool Init()
		{
			return true;
		}

		protected virtual bool Step(VFSequenceStepInfo stepInfo)
		{
			return true;
		}

		protected virtual bool CleanUp(bool sequenceComplete)
		{
			return true;
		}

		internal bool RunInit()
		{
			m_AbortRequested = false;
			Result.Value = ProcedureResultType.None;
			return Init();
		}

		internal bool RunStep(VFSequenceStepInfo stepInfo)
		{
			NextStepRequested = false;
			return Step(stepInfo);
		}

		internal bool RunCleanUp(bool sequenceComplete)
		{
			return CleanUp(sequenceComplete);
		}

		/// <summary>
		/// Aborts the run: this procedure ends at its next abort check and the rest are skipped.
		/// </summary>
		public void FireAbortRequest()
		{
			m_AbortRequested = true;
			VFSequenceTarget.Sequencer.RequestAbort();
		}

		public void FireNextStepRequest()
		{
			NextStepRequested = true;
		}

		public void SetRequiredInstruments(IVFInstrument[] instruments)
		{
			m_RequiredInstruments = instruments;
		}

		/// <summary>
		/// Adds the settings of another procedure that this one does not show yet.
		/// </summary>
		public void AddUniqueProperties(VFProcedure procedure)
		{
			foreach (IVFParameter parameter in procedure.Properties)
			{
				if (Properties[parameter.Name] == null)
					Properties.Add(parameter);
			}
		}

		#region Result tables

		protected bool InitTableData(VFGraphTable graphTable)
		{
			m_Tables[graphTable.Name] = graphTable;
			return true;
		}

		/// <summary>
		/// Shows the procedure's graph in the host's viewer.
		/// </summary>
		protected void AttachViewer(bool show = false)
		{
		}

		VFGraphTable Table(string table)
		{
			return m_Tables[table];
		}

		protected void SetX(string table, VFValue x)
		{
			Table(table).NewRow();
			Table(table).SetCell(Table(table).XColumn ?? x.Name, x.Value);
		}

		protected void SetX(string table, double x)
		{
			Table(table).NewRow();
			Table(table).SetCell(Table(table).XColumn, x);
		}

		protected void AddY(string table, string column, VFValue y)
		{
			Table(table).SetCell(column, y.Value);
		}

		protected void AddY(string table, string column, double y)
		{
			Table(table).SetCell(column, y);
		}

		protected void AddEntry(string table, string column, string value)
		{
			Table(table).AddEntry(column, value);
		}

		protected void AddEntry(string table, string column, double value)
		{
			Table(table).AddEntry(column, value);
		}

		protected void AddEntry(string table, string column, VFValue value)
		{
			Table(table).AddEntry(column, value.Value);
		}

		protected void AddResult(string table, bool passed)
		{
			Table(table).AddEntry(VFGraphTable.ResultColumn, passed);
		}

		#endregion

		#region Calibration tables

		protected void InitResultFromCalTable(VFCalTable[] calTables)
		{
			Result.Value = calTables.All(t => t.IsValid(false, true)) ? ProcedureResultType.Passed : ProcedureResultType.Failed;
		}

		/// <summary>
		/// Fills the graph with the table's calibrated points: the set value in the x column and
		/// the measured values in the plots.
		/// </summary>
		protected void LoadCaldataToGraphTable(VFCalTable calTable, VFGraphTable graphTable)
		{
			VFCalTable1dim table1dim = calTable as VFCalTable1dim;
			VFCalTable2dim table2dim = calTable as VFCalTable2dim;
			if (table1dim != null)
			{
				for (int i = 0; i < table1dim.CountInitial; i++)
				{
					double x, y;
					table1dim.GetInitial(i, out x, out y);
					graphTable.NewRow();
					graphTable.SetCell(graphTable.XColumn, x);
					graphTable.SetCell(graphTable.Plots[0], y);
				}
			}
			else if (table2dim != null)
			{
				for (int i = 0; i < table2dim.CountInitialX; i++)
				{
					graphTable.NewRow();
					for (int j = 0; j < table2dim.CountInitialY; j++)
					{
						double x = 0, y = 0, z = 0;
						table2dim.GetInitial(i, j, ref x, ref y, ref z);
						graphTable.SetCell(graphTable.XColumn, x);
						graphTable.SetCell(graphTable.Plots[j], z);
					}
				}
			}
		}

		protected void LoadCalParamToGraphTable(VFCalTable calTable, VFGraphTable graphTable)
		{
			foreach (KeyValuePair<string, string> parameter in calTable.Parameters)
				graphTable.AddParameter(parameter.Key, parameter.Value);
		}

		protected void LoadGraphTableParamToCalParam(VFGraphTable graphTable, VFCalTable calTable)
		{
			calTable.Parameters.Clear();
			foreach (KeyValuePair<string, string> parameter in graphTable.Parameters)
				calTable.Parameters[parameter.Key] = parameter.Value;
		}

		#endregion
	}

	public static class VFSequenceTarget
	{
		public static VFSequencer Sequencer { get; } = new VFSequencer();
	}

	/// <summary>
	/// Runs procedures of a product: the product's Init, then for each procedure Init and Step
	/// while it asks for a next step, then its CleanUp, and at the end the product's CleanUp.
	/// </summary>
	public class VFSequencer
	{
		public bool AbortInProgress { get; private set; }

		/// <summary>
		/// Ends the running procedure at its next abort check and skips the rest.
		/// </summary>
		public void RequestAbort()
		{
			AbortInProgress = true;
		}

		public bool Run(VFProduct product, params VFProcedure[] procedures)
		{
			AbortInProgress = false;
			product.IsFirstRun = true;
			if (!product.RunInit())
				return false;
			bool complete = true;
			foreach (VFProcedure procedure in procedures)
			{
				if (AbortInProgress)
					break;
				foreach (IVFInstrument instrument in procedure.RequiredInstruments.Where(i => i != null && !i.Connected))
					instrument.Connect();
				bool ok = procedure.RunInit();
				for (int step = 0; ok && !procedure.Abort; step++)
				{
					ok = procedure.RunStep(new VFSequenceStepInfo(step));
					if (!procedure.NextStepRequested)
						break;
				}
				complete &= ok && !procedure.Abort;
				procedure.RunCleanUp(ok && !procedure.Abort);
				product.IsFirstRun = false;
			}
			product.RunCleanUp(complete && !AbortInProgress);
			return complete && !AbortInProgress;
		}
	}
}
