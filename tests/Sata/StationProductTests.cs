/*
 * xUnit tests that bring up the SATA station, and for product tests the product via
 * SataSetup.BringUp, then check instruments, settings, log entries and user dialogs. Each test
 * builds its own SataSetup inside a using block. Its constructor resets the static program
 * information, the simulated bench and the logger, so log assertions only see entries from that
 * test, and disposal deletes the temporary data root.
 */
using System;
using System.Linq;
using TelbeRen.ValiFrame.Base;
using TelbeRen.ValiFrame.Instruments;
using TelbeRen.ValiFrame.Logging;
using TelbeRen.ValiFrame.SerialBusProducts.SataProduct;
using Xunit;

namespace TelbeRen.Tests.Sata
{
	public class StationProductTests
	{
		[Fact]
		public void Station_ComesUpWithTheInstrumentsItsSettingsName()
		{
			// Each "Name=Value" setting is applied through FromString before OnCreate, so creation
			// sees M8040A for both generator and detector.
			using (SataSetup setup = new SataSetup(ProductGroupE.K1, "Data Generator Type=M8040A", "Error Detector Type=M8040A"))
			{
				Assert.True(setup.Station.OnCreate());
				// Assert.Equal compares the sequences in order, so the instruments must be listed
				// M8040A first, then the scope.
				Assert.Equal(new[] { typeof(M8040A), typeof(VFAgDso) }, setup.Station.InstrumentManager.InstrumentsInUse.Select(i => i.GetType()));
				Assert.Equal(GenericSystemConfigE.M8040A, setup.Station.FrameGenerator.Instruments.BertConfig);
				Assert.NotNull(setup.Station.SetActiveConnection("No Connection"));
			}
		}

		[Fact]
		public void Station_MigratesDeprecatedSettingsAndRefusesAnUnsupportedGenerator()
		{
			using (SataSetup setup = new SataSetup("Data Generator Type=U4815_DataGenerator", "BIST-L Activation Type=BertScript"))
			{
				// Creation fails, yet the old BIST setting has already been migrated to Automated,
				// and both warnings are logged.
				Assert.False(setup.Station.OnCreate());
				Assert.Equal(RxTestBistControlE.Automated, setup.Station.BistControl);
				Assert.Contains(SataSetup.Log(VFLogLevel.Warning), m => m.StartsWith("The data generator 'U4815_DataGenerator' is no longer supported"));
				Assert.Contains(SataSetup.Log(VFLogLevel.Warning), m => m.StartsWith("Could not update station configuration"));
			}
		}

		[Fact]
		public void Station_RefusesTheCustomBerReaderWithoutLicence()
		{
			using (SataSetup setup = new SataSetup("Error Detector Type=CustomBer"))
			{
				// xUnit's Assert.Throws<Exception> demands exactly Exception, not a derived type.
				Assert.Throws<Exception>(() => setup.Station.OnCreate());
				Assert.Contains("No License for custom dll integration available", SataSetup.Log(VFLogLevel.Critical));
			}
		}

		[Fact]
		public void Station_GivesTheTestAutomationPlanOfItsProductGroupOnly()
		{
			using (SataSetup setup = new SataSetup(ProductGroupE.K1))
			{
				Assert.Contains("\"ProductGroup\": \"K1\"", setup.Station.ProductConfiguration);
				// ProgramInformation is static, so changing the group after setup makes the next
				// ProductConfiguration read throw.
				ProgramInformation.ProductGroup = (ProductGroupE)2;
				Assert.Throws<Exception>(() => setup.Station.ProductConfiguration);
			}
		}

		[Fact]
		public void Station_ShowsTheLastConnection()
		{
			using (SataSetup setup = new SataSetup())
			{
				Assert.True(setup.Station.OnCreate());
				setup.Station.Show();
				// Before any connection is set, Show only posts this single message, which the
				// scripted user answers with the first button.
				Assert.Equal(new[] { "No active connection!" }, setup.User.Messages);
				string name = SataConnectionGenerator.GetBistConnectionName(DataRateE.DataRate3G, "Host", SataConnectionGenerator.BistMessageE.Activation);
				setup.Station.SetActiveConnection(name);
				setup.Station.Show();
				// Single() proves that only the second Show opened a connection dialog.
				Assert.Equal(name, setup.User.Connections.Single().Name);
			}
		}

		[Fact]
		public void Product_ComesUpAndItsConfigurationIsRefusedWithoutLicence()
		{
			using (SataSetup setup = new SataSetup())
			{
				Assert.True(setup.BringUp());
				SataProduct product = setup.Product;
				Assert.Equal("Gen3", product.ProductInfo.ProductProperties["SATA Generation"].ToString());
				Assert.IsType<ErrorDetectorM8000>(product.ErrorDetector);
				Assert.Equal(VFAccessRights.NotVisible, product.UsePowerSwitchAutomation.AccessRights.Value);
				Assert.Equal(0.2, product.GetSpec("Rx Differential Voltage Gen3 Device").MinAbsolute.Value);
				// Without a licence Configure returns false and logs a critical message, so no
				// procedure sets are built.
				Assert.False(product.Configure());
				Assert.Contains("No license for SATA available", SataSetup.Log(VFLogLevel.Critical));
				Assert.Empty(product.ProcedureSets);
			}
		}

		[Fact]
		public void Product_NormalisesTransferFunctionFilesWhenTheyChange()
		{
			using (SataSetup setup = new SataSetup())
			{
				Assert.True(setup.BringUp());
				// The colon is dropped and the extension becomes .tf4.
				setup.Product.CustomChannelTransferFunctionFile.Value = "/filters/cus:tom/channel.txt";
				Assert.Equal("/filters/custom/channel.tf4", setup.Product.CustomChannelTransferFunctionFile.Value);
				// A leading slash and the .tf4 extension are added.
				setup.Product.CustomChannelPlusCicTransferFunctionFile.Value = "filters/cic";
				Assert.Equal("/filters/cic.tf4", setup.Product.CustomChannelPlusCicTransferFunctionFile.Value);
				// An empty path stays empty.
				setup.Product.CicTransferFunctionFile.Value = "";
				Assert.Equal("", setup.Product.CicTransferFunctionFile.Value);
			}
		}
	}
}
