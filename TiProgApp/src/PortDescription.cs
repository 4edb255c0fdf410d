/*
 * Builds a list of serial ports for the user interface. It either takes the D2xx ports whose
 * serial number matches a regular-expression pattern, or takes all plain COM ports with an empty
 * serial number. Each entry is a PortDescription, which decides whether it is a D2xx port from
 * whether its serial number is non-empty. Entries keep the order of the source list.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Brivovo.HW.Shared.CommonLib.CommPort;
using Brivovo.HW.Shared.CommonLib.D2xxPort;

namespace TiProgApp
{
    public interface IPortDescription
    {
        bool IsD2xxPort { get; }
        string SerialNumber { get; }
        string ComPortName { get; }
        int ComPortNumber { get; }

        string NameForUI { get; }
    }

    internal class PortDescription : IPortDescription
    {
        private readonly bool m_isD2xxPort;
        private readonly string m_serialNumber;

        private readonly string m_comPortName;
        private readonly int m_comPortNumber;

        public bool IsD2xxPort
        {
            get { return m_isD2xxPort; }
        }

        public string SerialNumber
        {
            get { return m_serialNumber; }
        }

        public string ComPortName
        {
            get { return m_comPortName; }
        }

        public int ComPortNumber
        {
            get { return m_comPortNumber; }
        }

        public string NameForUI
        {
            get
            {
                // A D2xx port with name "COM3" and serial "X1" shows as "COM3:    (X1)", while a
                // plain port shows only "COM3:".
                if (IsD2xxPort)
                {
                    return string.Format("{0}:    ({1})", ComPortName, SerialNumber);
                }

                return string.Format("{0}:", ComPortName);
            }
        }

        public PortDescription(string comPortName, int comPortNumber, string serialNumber)
        {
            // The port kind is taken only from the serial number, so an empty serial marks a plain
            // COM port, and a null serial throws here.
            m_isD2xxPort = serialNumber.Length > 0; 
            
            m_comPortName = comPortName;
            m_comPortNumber = comPortNumber;

            m_serialNumber = serialNumber;
        }
    }

    public class SortedListOfPorts : List<IPortDescription>
    {
        public SortedListOfPorts()
        {}
        
        public static SortedListOfPorts BuildListOfPorts(bool isD2xxPorts, string serialPrefix)
        {
            SortedListOfPorts portList = new SortedListOfPorts();

            if (isD2xxPorts)
            {
                // The prefix is used as a regex pattern, and IsMatch succeeds on a match anywhere
                // in the serial unless the pattern is anchored.
                Regex re = new Regex(serialPrefix);

                SortedListOfD2xxPorts list = new SortedListOfD2xxPorts(false);
                foreach (D2xxPortDescription port in list)
                {
                    if (re.IsMatch(port.SerialNumber))
                    {
                        portList.Add(new PortDescription(port.ComPortName, port.ComPortNumber, port.SerialNumber));
                    }
                }
            }
            else
            {
                SortedListOfCommPorts list = new SortedListOfCommPorts();
                foreach (CommPortDescription port in list)
                {
                    // Passing an empty serial makes IsD2xxPort false for every port added on this
                    // path.
                    portList.Add(new PortDescription(port.Name, port.Number, ""));
                }
            }

            return portList;
        }
    }
}
