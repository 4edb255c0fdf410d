/*
 * Builds a sorted list of D2XX devices from D2XX.ListOfD2xxDeviceInfos.ListDevices, passing
 * skipAlreadyOpened through unchanged. Each device keeps its serial number and COM port name, both
 * uppercased. Ordering is by the number after a leading COM, then by port name, then by serial
 * number. Devices whose port name yields 0 therefore sort ahead of COM1 and above, and are told
 * apart by name and serial.
 */
using System;
using System.Collections.Generic;

namespace Brivovo.HW.Shared.CommonLib.D2xxPort
{

	public class D2xxPortDescription
	{
		private readonly string m_serialNumber;
		private readonly string m_comPortName;

		public string SerialNumber { get { return m_serialNumber; } }
		public string ComPortName { get { return m_comPortName; } }
		public int ComPortNumber
		{
			// Parsed the same way as a plain COM port: COM7 gives 7, and anything that cannot be
			// parsed gives 0.
			get
			{
				int	number = 0;

				try
				{
					if( ComPortName.IndexOf("COM") == 0 )
					{
						number = Convert.ToInt32(ComPortName.Substring(3));
					}
				}
				catch {}
				return number;
			}
		}

		public D2xxPortDescription(string serialNumber, string comPortName)
		{
			// Uppercasing means com3 and COM3, or serials that differ only in case, compare as
			// equal in the string fallbacks of Compare.
			m_serialNumber = serialNumber.ToUpper();
			m_comPortName = comPortName.ToUpper();
		}

		public int Compare(D2xxPortDescription d2xxPortDescription)
		{
			// COM3 against COM12 gives 3 - 12 = -9, so COM3 sorts first. A string compare alone
			// would put COM12 first.
			int	res = ComPortNumber - d2xxPortDescription.ComPortNumber;

			if( res == 0)
			{
				res = string.Compare(ComPortName, d2xxPortDescription.ComPortName);
				if( res == 0)
				{
					res = string.Compare(SerialNumber, d2xxPortDescription.SerialNumber);
				}
			}
			return res;
		}
	}

	public class D2xxPortDescComparer : IComparer<D2xxPortDescription>
	{
		public int Compare(D2xxPortDescription x, D2xxPortDescription y)
		{
			return x.Compare(y);
		}
	}

	public class SortedListOfD2xxPorts : List<D2xxPortDescription>
	{
		public SortedListOfD2xxPorts(bool skipAlreadyOpened)
		{
			D2XX.ListOfD2xxDeviceInfos	d2xxDeviceInfos = D2XX.ListOfD2xxDeviceInfos.ListDevices(skipAlreadyOpened);

			foreach(D2XX.D2xxDeviceInfo	d2xxDeviceInfo in d2xxDeviceInfos)
			{
				D2xxPortDescription port = new D2xxPortDescription(d2xxDeviceInfo.Serial, d2xxDeviceInfo.ComPortName);
				Add(port);
			}
			Sort(new D2xxPortDescComparer());
		}
	}
}
