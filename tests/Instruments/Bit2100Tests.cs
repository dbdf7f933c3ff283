extern alias Bit2100;

using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Bit2100::TelbeRen.ValiFrame.Instruments;
using TelbeRen.DeviceStandIns;
using TelbeRen.ValiFrame.Instruments;
using Xunit;

namespace TelbeRen.Tests.Instruments
{
	public class Bit2100Tests
	{
		const string Frames = "1:4,4,4,4;2:8,8";

		static VFBit2100 Create()
		{
			// The creator's result is cast to the concrete driver, so the aliased assembly must be
			// the one whose creator builds this driver.
			return (VFBit2100)new VFInstanceCreator().CreateInstance();
		}

		static VFBit2100 Connect(Bit2100StandIn standIn)
		{
			VFBit2100 driver = Create();
			driver.Address = "TCPIP0::127.0.0.1::" + standIn.Port + "::SOCKET";
			driver.Connect();
			return driver;
		}

		[Fact]
		public void Connect_RetriesAVisaAddressAsSocketOn5025AndReadsTheFrames()
		{
			using (Bit2100StandIn standIn = new Bit2100StandIn(5025, Frames))
			{
				VFBit2100 driver = Create();
				driver.Address = "TCPIP0::127.0.0.1::inst0::INSTR";
				driver.Connect();
				Assert.True(driver.Connected);
				VFSwitchFrame[] frames = driver.GetConfiguration();
				Assert.Equal(new[] { 1, 2 }, frames.Select(f => f.Frame));
				Assert.Equal(new[] { 8, 8 }, frames[1].ModulePaths);
				driver.Disconnect();
			}
		}

		[Fact]
		public void GetConfiguration_IsEmptyBeforeConnectingAndRereadsTheFrames()
		{
			// A driver that never connected reports no frames instead of throwing.
			Assert.Empty(Create().GetConfiguration());
			using (Bit2100StandIn standIn = new Bit2100StandIn(0, Frames))
			{
				VFBit2100 driver = Connect(standIn);
				standIn.SetFrames("3:2");
				Assert.Equal(3, driver.GetConfiguration().Single().Frame);
				driver.Disconnect();
			}
		}

		[Fact]
		public void SelectFrameAndSetSwitch_SetThePathsAndDoNothingWhileDisconnected()
		{
			using (Bit2100StandIn standIn = new Bit2100StandIn(0, Frames))
			{
				VFBit2100 driver = Create();
				driver.SelectFrame(2);
				driver.SetSwitch(0, 1);
				driver.SetSwitch(1, 1, 1, 1);
				// While disconnected, selecting a frame and setting switches send nothing at all.
				Assert.Empty(standIn.Received);

				driver = Connect(standIn);
				driver.SelectFrame(2);
				driver.SetSwitch(1, 8);
				// Modules count from 0: module 1 is the second module, and module 0 keeps its path
				// 0.
				Assert.Equal(new[] { 0, 8 }, standIn.GetPaths(2));
				driver.SelectFrame(1);
				driver.SetSwitch(1, 2, 3, 4);
				Assert.Equal(new[] { 1, 2, 3, 4 }, standIn.GetPaths(1));
				driver.Disconnect();
			}
		}

		[Fact]
		public void SelfTestAndReset()
		{
			using (Bit2100StandIn standIn = new Bit2100StandIn(0, Frames))
			{
				VFBit2100 driver = Connect(standIn);
				Assert.True(driver.SelfTest());
				standIn.SelfTestResult = 1;
				// A nonzero self-test result from the instrument makes SelfTest return false.
				Assert.False(driver.SelfTest());

				// A path is set first so that the reset visibly returns every path of frame 1 to
				// 0.
				driver.SetSwitch(0, 3);
				driver.Reset();
				Assert.Equal(new[] { 0, 0, 0, 0 }, standIn.GetPaths(1));
				// Reset ends with these three commands in this order: the reset, an error query,
				// and a reread of the frames.
				Assert.Equal(new[] { "*RST", "SYST:ERR?", "SYST:CONF?" }, standIn.Received.Skip(standIn.Received.Count - 3));
				driver.Disconnect();
			}
		}

		[Fact]
		public void Connect_SecondFailureThrowsTheDriversMessage()
		{
			// Binds an ephemeral port and then releases it, leaving a port on which connection
			// attempts should be refused.
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int closedPort = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			VFBit2100 driver = Create();
			driver.Address = "TCPIP0::127.0.0.1::" + closedPort + "::SOCKET";
			ApplicationException exception = Assert.Throws<ApplicationException>(() => driver.Connect());
			// The driver reports its own message instead of the socket error, and stays
			// disconnected.
			Assert.Equal("Could not connect to BIT-2100 Switch system.", exception.Message);
			Assert.False(driver.Connected);
		}

		[Fact]
		public void MissingModuleOrFrame_ThrowsTheInstrumentsErrorAndStopsTheFourPortSet()
		{
			using (Bit2100StandIn standIn = new Bit2100StandIn(0, "1:4,4"))
			{
				VFBit2100 driver = Connect(standIn);
				VFInstrumentException exception = Assert.Throws<VFInstrumentException>(() => driver.SetSwitch(9, 1));
				// The instrument's error-queue entry is appended in parentheses after the driver's
				// own text.
				Assert.Equal("Could not set module 9 to 1 (-222,\"Data out of range;no module 9 in frame 1\")", exception.Message);
				exception = Assert.Throws<VFInstrumentException>(() => driver.SelectFrame(7));
				Assert.Equal("Could not select frame 7 (-222,\"Data out of range;no frame 7\")", exception.Message);

				// Frame 1 has only two modules. The first two paths are set, the call then throws,
				// and the remaining pair 3,4 is never sent.
				Assert.Throws<VFInstrumentException>(() => driver.SetSwitch(1, 2, 3, 4));
				Assert.Equal(new[] { 1, 2 }, standIn.GetPaths(1));
				Assert.DoesNotContain("PATH 3,4", standIn.Received);
				driver.Disconnect();
			}
		}
	}
}
