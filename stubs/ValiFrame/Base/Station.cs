// Stand-in for the ValiFrame framework: the station plug-in base, its configuration panel base
// and its calibration data.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using TelbeRen.ValiFrame.Instruments;
using TelbeRen.ValiFrame.Logging;

namespace TelbeRen.ValiFrame.Base
{
	/// <summary>
	/// The panel the Station Configurator shows for a station. The host calls UpdatePanel after
	/// creating it.
	/// </summary>
	public abstract class IConfigurationPanel : UserControl
	{
		public abstract void UpdatePanel();

		/// <summary>
		/// Null when the picture is missing or cannot be read.
		/// </summary>
		protected Bitmap TryGetImage(string fullPath)
		{
			try
			{
				return File.Exists(fullPath) ? new Bitmap(fullPath) : null;
			}
			catch (ArgumentException)
			{
				return null;
			}
		}
	}

	/// <summary>
	/// The station's calibration tables: files under the calibration root, one per table, in sub
	/// folders that the product chooses.
	/// </summary>
	public class VFCalData
	{
		readonly Dictionary<string, VFCalTable> m_Tables = new Dictionary<string, VFCalTable>();

		/// <summary>
		/// Root folder of all calibration tables.
		/// </summary>
		public string CalTablesSubDirectory
		{
			get { return Path.Combine(VFDirectories.DataRoot, "Calibrations"); }
		}

		/// <summary>
		/// When set, a table made with other instruments than the current ones still counts as
		/// valid.
		/// </summary>
		public bool SkipCalTableParameterChecks { get; set; }

		public IEnumerable<VFCalTable> CalTables
		{
			get { return m_Tables.Values; }
		}

		string FileName(VFCalTable table, string subDirectory)
		{
			return Path.Combine(CalTablesSubDirectory, subDirectory, table.Name + ".cal");
		}

		/// <summary>
		/// Registers the table and loads its initial data from the sub folder when the file is
		/// there; clearIfMissing empties a table whose file is not.
		/// </summary>
		public bool LoadCalTableIfExists(VFCalTable table, string subDirectory, bool clearIfMissing)
		{
			m_Tables[table.Name] = table;
			string fileName = FileName(table, subDirectory);
			if (!File.Exists(fileName))
			{
				if (clearIfMissing)
					table.ClearInitial();
				return false;
			}
			table.Load(fileName);
			return true;
		}

		public void SaveCalTable(VFCalTable table, string subDirectory, bool offline)
		{
			m_Tables[table.Name] = table;
			string fileName = FileName(table, subDirectory);
			Directory.CreateDirectory(Path.GetDirectoryName(fileName));
			table.Save(fileName, offline);
		}

		public VFCalTable GetCalTable(string name)
		{
			VFCalTable table;
			return m_Tables.TryGetValue(name, out table) ? table : null;
		}
	}

	/// <summary>
	/// Base of a station plug-in. The host creates it, gives its saved settings to Properties and
	/// calls OnCreate, which defines the supported instruments and picks those in use.
	/// </summary>
	public class VFStation : IVFComponentClass
	{
		protected List<VFConnectionSetup> m_Connections = new List<VFConnectionSetup>();

		protected VFConnectionSetup m_ActiveConnection;

		protected IConfigurationPanel m_ConfigurationPanel;

		public VFStation(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }

		public int StationID { get; set; }

		public VFProperties Properties { get; } = new VFProperties();

		public VFInstrumentManager InstrumentManager { get; } = new VFInstrumentManager();

		public VFCalData CalData { get; } = new VFCalData();

		public VFLogger Log
		{
			get { return VFLogger.Instance; }
		}

		public IEnumerable<VFConnectionSetup> Connections
		{
			get { return m_Connections; }
		}

		public IConfigurationPanel ConfigurationPanel
		{
			get { return m_ConfigurationPanel; }
		}

		/// <summary>
		/// The station's test-automation plan for the running product group.
		/// </summary>
		public string ProductConfiguration
		{
			get { return GetProductConfigurationString(ProgramInformation.ProductGroup); }
		}

		public virtual bool OnCreate()
		{
			SetupSupportedInstruments();
			return UpdateInstrumentInUseList();
		}

		public virtual void SetupSupportedInstruments()
		{
		}

		public virtual bool UpdateInstrumentInUseList()
		{
			return true;
		}

		public virtual void CreateConfigPanel()
		{
		}

		/// <summary>
		/// Shows the connection of the last test run.
		/// </summary>
		public virtual void Show()
		{
		}

		protected virtual string GetProductConfigurationString(ProductGroupE productGroup)
		{
			return "";
		}

		/// <summary>
		/// Null, and no active connection, when the station has no connection of that name.
		/// </summary>
		public VFConnectionSetup SetActiveConnection(string name)
		{
			m_ActiveConnection = m_Connections.FirstOrDefault(c => c.Name == name);
			return m_ActiveConnection;
		}
	}
}
