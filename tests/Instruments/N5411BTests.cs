extern alias N5411B;

using System.Linq;
using N5411B::TelbeRen.ValiFrame.Instruments;
using TelbeRen.DeviceStandIns;
using TelbeRen.ValiFrame.Instruments;
using TelbeRen.ValiFrame.Logging;
using Xunit;

namespace TelbeRen.Tests.Instruments
{
	public class N5411BTests
	{
		static VFInstrument Create(N5411BStandIn standIn)
		{
			VFInstrument driver = (VFInstrument)new VFInstanceCreator().CreateInstance();
			driver.Address = "127.0.0.1:" + standIn.Port;
			return driver;
		}

		[Fact]
		public void Connect_StartsTheApplicationByItsStartName()
		{
			using (N5411BStandIn standIn = new N5411BStandIn(0, "SATA6G Test", "1.86.0.0"))
			{
				VFInstrument driver = Create(standIn);
				driver.Connect();
				Assert.True(driver.Connected);
				Assert.Equal(new[] { "N5411B SATA6G Test App" }, standIn.Started);
				driver.Disconnect();
			}
		}

		[Fact]
		public void Connect_RefusesAnotherApplication()
		{
			using (N5411BStandIn standIn = new N5411BStandIn(0, "PCIe Test", "1.86.0.0"))
			{
				VFInstrument driver = Create(standIn);
				VFInstrumentException exception = Assert.Throws<VFInstrumentException>(() => driver.Connect());
				Assert.Contains("'PCIe Test'", exception.Message);
				// The refusal names both the application found and the one the driver needs.
				Assert.Contains("'SATA6G Test'", exception.Message);
				Assert.False(driver.Connected);
			}
		}

		[Fact]
		public void Connect_WarnsForAnUntestedRevision()
		{
			using (N5411BStandIn standIn = new N5411BStandIn(0, "SATA6G Test", "9.99.0.0"))
			{
				VFInstrument driver = Create(standIn);
				driver.Connect();
				Assert.True(driver.Connected);
				// The warning shows the found revision, followed by the tested revision in
				// parentheses.
				Assert.Contains(VFLogger.Instance.Entries, e => e.Level == VFLogLevel.Warning && e.Message.Contains("9.99.0.0") && e.Message.Contains("(1.86.0.0)"));
				driver.Disconnect();
			}
		}
	}
}
