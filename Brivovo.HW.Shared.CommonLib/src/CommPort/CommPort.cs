/*
 * Lists the serial ports that SerialPort.GetPortNames reports, uppercases each name into a
 * CommPortDescription and sorts them. Compare orders by the number after a leading COM, so COM2
 * comes before COM10, and then by the name itself. CommPortDescComparer passes that ordering to
 * List.Sort.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;

namespace Brivovo.HW.Shared.CommonLib.CommPort
{
	public class CommPortDescription
	{
		private readonly string m_Name;
		public string Name { get { return m_Name; } }
		public int Number
		{
			// COM12 gives 12. A name that does not begin with COM, or whose suffix Convert.ToInt32
			// rejects (such as COMX), gives 0 because the exception is swallowed.
			get
			{
				int	number = 0;

				try
				{
					if( Name.IndexOf("COM") == 0 )
					{
						number = Convert.ToInt32(Name.Substring(3));
					}
				}
				catch {}
				return number;
			}
		}

		public CommPortDescription(string portName)
		{
			m_Name = portName.ToUpper();
		}

		public int Compare(CommPortDescription portDescription)
		{
			// Ties, including two non-COM names that both give 0, fall back to comparing the
			// names.
			int	res = Number - portDescription.Number;

			if( res == 0)
			{
				res = string.Compare(Name, portDescription.Name);
			}
			return res;
		}
	}

	public class CommPortDescComparer : IComparer<CommPortDescription>
	{
		public int Compare(CommPortDescription x, CommPortDescription y)
		{
			return x.Compare(y);
		}
	}

	public class SortedListOfCommPorts : List<CommPortDescription>
	{
		public SortedListOfCommPorts()
		{
			string[]	portNames = SerialPort.GetPortNames();

			foreach(string portName in portNames)
			{
				CommPortDescription portDescription = new CommPortDescription(portName);
				Add(portDescription);
			}
			Sort(new CommPortDescComparer());
		}
	}
}
