// Stand-in for the ValiFrame framework: the product plug-in base, its information and the
// specifications.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using TelbeRen.ValiFrame.Logging;
using TelbeRen.ValiFrame.Sequence;

namespace TelbeRen.ValiFrame.Base
{
	/// <summary>
	/// Names the product an assembly holds.
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly)]
	public class VFProductAttribute : Attribute
	{
		public VFProductAttribute(VFProduct.ProductE product)
		{
			Product = product;
		}

		public VFProduct.ProductE Product { get; private set; }
	}

	/// <summary>
	/// What the host keeps for a product: the expert mode the user chose and the settings that
	/// identify the product's configuration, by name.
	/// </summary>
	public class VFProductInfo
	{
		public bool ExpertMode { get; set; }

		public Dictionary<string, IVFParameter> ProductProperties { get; } = new Dictionary<string, IVFParameter>();
	}

	/// <summary>
	/// A limit of the standard. The values are absolute: Min and Max bound it, Center is their mean.
	/// </summary>
	public class VFSpecification
	{
		public VFSpecification(string name, VFValue minAbsolute, VFValue maxAbsolute, VFValue minRelative, VFValue maxRelative)
		{
			Name = name;
			MinAbsolute = minAbsolute;
			MaxAbsolute = maxAbsolute;
			MinRelative = minRelative;
			MaxRelative = maxRelative;
		}

		public string Name { get; private set; }

		public string Description { get; set; }

		public VFValue MinAbsolute { get; private set; }

		public VFValue MaxAbsolute { get; private set; }

		public VFValue MinRelative { get; private set; }

		public VFValue MaxRelative { get; private set; }

		public VFValue CenterAbsolute
		{
			get { return new VFValue((MinAbsolute.Value + MaxAbsolute.Value) / 2, MinAbsolute.Unit); }
		}
	}

	/// <summary>
	/// Base of a product plug-in. The host attaches the station, then calls OnCreate, PreInit and
	/// Configure; the sequencer calls Init and CleanUp around each run.
	/// </summary>
	public class VFProduct : IVFComponentClass
	{
		public enum ProductE
		{
			SataM
		}

		protected List<VFSpecification> m_Specs = new List<VFSpecification>();

		readonly List<VFProcedureSubset> m_ProcedureSets = new List<VFProcedureSubset>();

		public VFStation Station { get; set; }

		public VFProductInfo ProductInfo { get; } = new VFProductInfo();

		public VFProperties Properties { get; } = new VFProperties();

		public VFLogger Log
		{
			get { return VFLogger.Instance; }
		}

		/// <summary>
		/// True during the first procedure of a run.
		/// </summary>
		public bool IsFirstRun { get; internal set; }

		/// <summary>
		/// Whether Configure shows the configuration dialog; the host sets it when the user asks for
		/// it.
		/// </summary>
		public bool ShowConfigDialog { get; set; }

		public Form ConfigDialog { get; set; }

		public IList<VFProcedureSubset> ProcedureSets
		{
			get { return m_ProcedureSets; }
		}

		public IEnumerable<VFSpecification> Specs
		{
			get { return m_Specs; }
		}

		public virtual bool OnCreate()
		{
			return Station != null;
		}

		public virtual bool PreInit()
		{
			return true;
		}

		/// <summary>
		/// Shows the configuration dialog when there is one; Cancel leaves the configuration as it
		/// was.
		/// </summary>
		public virtual bool Configure()
		{
			return ConfigDialog == null || ConfigDialog.ShowDialog() == DialogResult.OK;
		}

		protected virtual bool Init()
		{
			return true;
		}

		protected virtual bool CleanUp(bool sequenceComplete)
		{
			return true;
		}

		internal bool RunInit()
		{
			return Init();
		}

		internal bool RunCleanUp(bool sequenceComplete)
		{
			return CleanUp(sequenceComplete);
		}

		public void ClearProcedureSets()
		{
			m_ProcedureSets.Clear();
		}

		public VFProcedureSubset AddProcedureSet(string name)
		{
			VFProcedureSubset set = new VFProcedureSubset(name);
			set.Product = this;
			m_ProcedureSets.Add(set);
			return set;
		}

		public VFSpecification GetSpec(string name)
		{
			VFSpecification spec = m_Specs.FirstOrDefault(s => s.Name == name);
			if (spec == null)
				throw new ApplicationException("Specification '" + name + "' is not defined.");
			return spec;
		}
	}
}
