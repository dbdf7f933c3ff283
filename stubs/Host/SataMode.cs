// Stand-in for the ValiFrame host program: bringing up the SATA station and product plug-in.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using TelbeRen.ValiFrame.Base;
using TelbeRen.ValiFrame.Sequence;

namespace TelbeRen.Host
{
	/// <summary>
	/// Host sata &lt;plug-in.dll&gt; [k0|k1] [expert] [show] [panel] ["Setting=Value" ...]: sets the
	/// program information, creates the station and the product through their VFInstanceCreators,
	/// gives the station the settings, brings both up (station OnCreate; product attached,
	/// OnCreate, PreInit, Configure) and prints what they set up. With panel it is the Station
	/// Configurator instead: it shows the station's configuration panel and prints the settings
	/// the panel leaves.
	/// </summary>
	static class SataMode
	{
		public static int Run(string[] args)
		{
			if (args.Length < 1)
			{
				Console.Error.WriteLine("Host sata <SataProduct.dll> [k0|k1] [expert] [show] [panel] [\"Setting=Value\" ...]");
				return 2;
			}
			ProgramInformation.Standard = "SATA";
			ProgramInformation.Name = "ValiFrame SATA";
			ProgramInformation.ProductGroup = args.Contains("k1") ? ProductGroupE.K1 : ProductGroupE.K0;
			Assembly plugIn = Assembly.LoadFrom(Path.GetFullPath(args[0]));
			VFStation station = (VFStation)Create(plugIn, true);
			VFProduct product = (VFProduct)Create(plugIn, false);

			foreach (string setting in args.Skip(1).Where(a => a.Contains("=")))
			{
				string[] parts = setting.Split(new[] { '=' }, 2);
				VFObject parameter = station.Properties[parts[0]] as VFObject;
				if (parameter == null || !parameter.FromString(parts[1]))
				{
					Console.Error.WriteLine("station has no setting '" + parts[0] + "' taking '" + parts[1] + "'");
					return 2;
				}
			}
			Console.WriteLine("station: " + station.Name + " " + string.Join(", ", station.Properties.Cast<VFObject>().Select(p => p.Name + "=" + p)));
			bool created;
			try
			{
				created = station.OnCreate();
			}
			catch (Exception exception)
			{
				Console.WriteLine("station OnCreate: error: " + Program.Describe(exception));
				return 1;
			}
			Console.WriteLine("station OnCreate: " + created);
			Console.WriteLine("instruments in use: " + string.Join(", ", station.InstrumentManager.InstrumentsInUse.Select(i => i.Name + " (" + i.Description + ")")));
			if (!created)
				return 1;
			if (args.Contains("panel"))
				return ShowPanel(station);
			Console.WriteLine("connections: " + station.Connections.Count());
			Console.WriteLine("test-automation plan (" + ProgramInformation.ProductGroup + "): " + station.ProductConfiguration);
			if (args.Contains("show"))
				station.Show();

			product.Station = station;
			product.ProductInfo.ExpertMode = args.Contains("expert");
			bool ok = product.OnCreate() && product.PreInit();
			Console.WriteLine("product OnCreate and PreInit: " + ok);
			foreach (var setting in product.ProductInfo.ProductProperties)
				Console.WriteLine("  " + setting.Key + " = " + setting.Value);
			foreach (VFSpecification spec in product.Specs)
				Console.WriteLine("  spec " + spec.Name + ": " + spec.MinAbsolute + " .. " + spec.MaxAbsolute);
			bool configured = product.Configure();
			Console.WriteLine("product Configure: " + configured);
			foreach (VFProcedureSubset set in product.ProcedureSets)
				Print(set, "  ");
			return ok ? 0 : 1;
		}

		/// <summary>
		/// Creates the station's panel, has it show the settings and shows it in a window; when the
		/// window is closed, prints the settings and the instruments in use.
		/// </summary>
		static int ShowPanel(VFStation station)
		{
			station.CreateConfigPanel();
			IConfigurationPanel panel = station.ConfigurationPanel;
			panel.UpdatePanel();
			using (Form form = new Form())
			{
				form.Text = "Station Configurator - " + station.Name;
				form.ClientSize = panel.Size;
				form.Controls.Add(panel);
				Application.Run(form);
			}
			Console.WriteLine("station: " + string.Join(" ", station.Properties.Cast<VFObject>().Select(p => "\"" + p.Name + "=" + p + "\"")));
			Console.WriteLine("instruments in use: " + string.Join(", ", station.InstrumentManager.InstrumentsInUse.Select(i => i.Name)));
			return 0;
		}

		/// <summary>
		/// The plug-in holds the station's creator in the stations namespace and the product's in
		/// its own.
		/// </summary>
		static IVFComponentClass Create(Assembly plugIn, bool station)
		{
			Type creator = plugIn.GetTypes().Single(t => typeof(VFComponent).IsAssignableFrom(t) && t.Namespace.EndsWith(".Stations") == station);
			return ((VFComponent)Activator.CreateInstance(creator)).CreateInstance();
		}

		static void Print(VFProcedureSubset subset, string indent)
		{
			Console.WriteLine(indent + subset.Name);
			foreach (VFProcedure procedure in subset.Procedures)
				Console.WriteLine(indent + "  " + procedure.ProcedureID + " " + procedure.Name);
			foreach (VFProcedureSubset child in subset.Subsets)
				Print(child, indent + "  ");
		}
	}
}
