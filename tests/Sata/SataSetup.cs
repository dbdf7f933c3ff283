using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using TelbeRen.ValiFrame.Base;
using TelbeRen.ValiFrame.Base.Services;
using TelbeRen.ValiFrame.Instruments;
using TelbeRen.ValiFrame.Logging;
using TelbeRen.ValiFrame.SerialBusProducts.SataProduct;
using TelbeRen.ValiFrame.Stations;

namespace TelbeRen.Tests.Sata
{
	/// <summary>
	/// The SATA station and product brought up as the host does: program information set, the
	/// station created through its VFInstanceCreator with its settings, then created; the product
	/// created, attached to the station, created and pre-initialised. Folders are temporary.
	/// </summary>
	class SataSetup : IDisposable
	{
		readonly string m_DataRoot = Path.Combine(Path.GetTempPath(), "SataSetup" + Guid.NewGuid().ToString("N"));

		public SataSetup(ProductGroupE productGroup, params string[] stationSettings)
		{
			ProgramInformation.Standard = "SATA";
			ProgramInformation.ProductGroup = productGroup;
			VFDirectories.DataRoot = m_DataRoot;
			SimulatedBench.Reset();
			VFLogger.Instance.Clear();
			UserInteraction.Register(User);
			Station = (SataStation)new TelbeRen.ValiFrame.Stations.VFInstanceCreator().CreateInstance();
			foreach (string setting in stationSettings)
			{
				string[] parts = setting.Split('=');
				((VFObject)Station.Properties[parts[0]]).FromString(parts[1]);
			}
		}

		public SataSetup(params string[] stationSettings)
			: this(ProductGroupE.K0, stationSettings)
		{
		}

		public SataStation Station { get; private set; }

		public SataProduct Product { get; private set; }

		public ScriptedUserInteraction User { get; } = new ScriptedUserInteraction();

		public static IEnumerable<string> Log(VFLogLevel level)
		{
			return VFLogger.Instance.Entries.Where(e => e.Level == level).Select(e => e.Message);
		}

		/// <summary>
		/// Creates the station, then the product; false when a step fails.
		/// </summary>
		public bool BringUp(bool expertMode = false)
		{
			if (!Station.OnCreate())
				return false;
			Product = (SataProduct)new TelbeRen.ValiFrame.SerialBusProducts.SataProduct.VFInstanceCreator().CreateInstance();
			((VFProduct)Product).Station = Station;
			Product.ProductInfo.ExpertMode = expertMode;
			return Product.OnCreate() && Product.PreInit();
		}

		public void Dispose()
		{
			if (Directory.Exists(m_DataRoot))
				Directory.Delete(m_DataRoot, true);
		}
	}

	/// <summary>
	/// The user: records what is shown and answers with the queued answers, else with the first
	/// button.
	/// </summary>
	class ScriptedUserInteraction : IUserInteraction
	{
		public List<string> Messages { get; } = new List<string>();

		public List<VFConnectionSetup> Connections { get; } = new List<VFConnectionSetup>();

		public Queue<UserInteraction.ResultE> Answers { get; } = new Queue<UserInteraction.ResultE>();

		/// <summary>
		/// Runs when a message is answered, as the user's own action.
		/// </summary>
		public Action<string> OnMessage { get; set; }

		public UserInteraction.ResultE ShowMessage(string message, string title, UserInteraction.OptionsE options, UserInteraction.IconE icon, UserInteraction.DefaultOptionE defaultOption)
		{
			Messages.Add(message);
			OnMessage?.Invoke(message);
			return Answers.Count > 0 ? Answers.Dequeue() : UserInteraction.Answers(options)[0];
		}

		public UserInteraction.ResultE ShowConnection(VFConnectionSetup connection, IWin32Window owner, string title, string message, string helpText, bool showCancel)
		{
			Connections.Add(connection);
			return Answers.Count > 0 ? Answers.Dequeue() : UserInteraction.ResultE.OK;
		}
	}
}
