using System;
using System.Diagnostics;
using System.IO.Ports;
using Brivovo.D2XX;
using Brivovo.TiProg.Transport.Control;
using TiProgApp;
using Xunit;

namespace TiProg.Tests
{
	// The D2XX wrapper over the FTDI driver stand-in (stubs/ftd2xx): it lists the one device its environment names
	// and carries that device's data to the programmer stand-in's pty.
	public class D2xxTests
	{
		const string Serial = "TP2X0001";
		static readonly string LinkPath = "/tmp/ttyTiProgD2xx" + Process.GetCurrentProcess().Id;	// own to this run

		public D2xxTests()
		{
			// The driver reads these at each listing and open.
			Environment.SetEnvironmentVariable("TIPROG_D2XX_SERIAL", Serial);
			Environment.SetEnvironmentVariable("TIPROG_D2XX_DESCRIPTION", "TiProg programmer");
			Environment.SetEnvironmentVariable("TIPROG_D2XX_PORT", LinkPath);
		}

		// The programmer's control link over a D2XX port, set up as ControlUSART does over a serial port.
		sealed class ControlD2xx : ControlBase
		{
			public ControlD2xx(D2xxComPort port) { Init(port.BaseStream, port.BaseStream); }
		}

		[Fact]
		public void ListDevicesListsTheDevice()
		{
			D2xxDeviceInfo device = Assert.Single(ListOfD2xxDeviceInfos.ListDevices(true));
			Assert.Equal(Serial, device.Serial);
			Assert.Equal("TiProg programmer", device.Description);
			Assert.False(device.IsAlreadyOpened);
		}

		[Fact]
		public void BuildListOfPortsListsTheDeviceAsAD2xxPortMatchingThePrefix()
		{
			IPortDescription port = Assert.Single(SortedListOfPorts.BuildListOfPorts(true, "^TP2X"));
			Assert.True(port.IsD2xxPort);
			Assert.Equal(Serial, port.SerialNumber);
			Assert.Empty(SortedListOfPorts.BuildListOfPorts(true, "^TPX"));
		}

		[Fact]
		public void PortOpenedOnTheSerialNumberCarriesAControlRequestAndItsAnswer()
		{
			using (new DeviceStandIn(LinkPath, "--firmware", "1.2.3"))
			{
				D2xxComPort port = ListOfD2xxDeviceInfos.ListDevices(true)[0].OpenComPortBySerialNumber(115200, Parity.None, 8, StopBits.Two);
				port.ReadTimeout = 5000;
				try
				{
					using (var control = new ControlD2xx(port))
						Assert.Equal("1.2.3", control.ReadFirmwareInfo().Version.ToString());
				}
				finally { port.Close(); }
			}
		}

		[Fact]
		public void AnOpenedDeviceIsListedAsOpened()
		{
			using (new DeviceStandIn(LinkPath))
			{
				D2xxComPort port = ListOfD2xxDeviceInfos.ListDevices(true)[0].OpenComPortBySerialNumber(115200, Parity.None, 8, StopBits.Two);
				try
				{
					Assert.True(Assert.Single(ListOfD2xxDeviceInfos.ListDevices(false)).IsAlreadyOpened);
					Assert.Empty(ListOfD2xxDeviceInfos.ListDevices(true));
				}
				finally { port.Close(); }
			}
		}

		[Fact]
		public void StreamRefusesACountPastTheBufferAndThrowsWhenItsTimeoutsEnd()
		{
			using (var device = new DeviceStandIn(LinkPath))
			{
				D2xxComPort port = ListOfD2xxDeviceInfos.ListDevices(true)[0].OpenComPortBySerialNumber(115200, Parity.None, 8, StopBits.Two);
				try
				{
					Assert.Throws<ArgumentException>(() => port.BaseStream.Write(new byte[8], 4, 8));
					Assert.Throws<ArgumentException>(() => port.BaseStream.Read(new byte[8], 4, 8));
					port.ReadTimeout = 100;
					Assert.Throws<TimeoutException>(() => port.BaseStream.Read(new byte[8], 0, 8));
					// A paused device reads nothing, so the line's buffer fills before all is sent.
					Process.Start("kill", "-STOP " + device.ProcessId).WaitForExit();
					port.WriteTimeout = 100;
					Assert.Throws<TimeoutException>(() => port.BaseStream.Write(new byte[1 << 20], 0, 1 << 20));
				}
				finally { port.Close(); }
			}
		}

		[Fact]
		public void OpeningAnUnknownSerialNumberFails()
		{
			var port = new D2xxComPort("TP2X0002", 115200, Parity.None, 8, StopBits.Two);
			Assert.Throws<D2xxException>(() => port.Open());
			Assert.False(port.IsOpen);
		}
	}
}
