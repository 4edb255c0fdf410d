using Microsoft.Win32;
using System;
using System.Collections.Generic;

namespace Brivovo.D2XX
{
    /// <summary>
    /// List of attached adapters, built by ListDevices and searchable by com port name.
    /// </summary>
    public class ListOfD2xxDeviceInfos : List<D2xxDeviceInfo>
    {
        /// <summary>
        /// Returns a list of the connected devices and their <see cref="D2xxDeviceInfo.ComPortName"/>.<br></br><br></br>
        /// Usage:
        /// <code>
        /// ListOfD2xxDeviceInfos infos = ListOfD2xxDeviceInfos.ListDevices(true);
        /// </code>
        /// </summary>
        /// <param name="skipAlreadyOpened"> Skips connected devices if they are already opened.</param>
        /// <note>Throws an exception on error of the underlying library.</note>
        /// <returns> Infos on the ftDevices that are compatible with the D2xx library.</returns>
        public static unsafe ListOfD2xxDeviceInfos ListDevices(bool skipAlreadyOpened)
        {
            ListOfD2xxDeviceInfos ftDevices = new ListOfD2xxDeviceInfos();
            uint devCount = 0;

            // get number of currently connected devices of the matching product type
            var status = D2xxInterop.FT_CreateDeviceInfoList(ref devCount);
            if (status != D2xxInterop.FT_STATUS.FT_OK)
            {
                throw new D2xxException("FT_CreateDeviceInfoList", status);
            }

            // check for any available device
            for (uint x = 0; x < devCount; x++)
            {
                // Fixed buffers of 16 and 64 bytes are handed to the driver with no length, so the
                // driver's serial and description must fit in them.
                byte[] serialAsChars = new byte[16];
                byte[] descriptionAsChars = new byte[64];
                uint flags = 0;
                uint devType = 0;
                uint devId = 0;
                uint locId = 0;
                uint handle = 0;

                fixed (byte* pserial = serialAsChars, pdesc = descriptionAsChars)
                {
                    // get data for each device
                    status = D2xxInterop.FT_GetDeviceInfoDetail(x, ref flags, ref devType, ref devId, ref locId, pserial, pdesc, ref handle);
                    if (status != D2xxInterop.FT_STATUS.FT_OK)
                    {
                        throw new D2xxException("FT_GetDeviceInfoDetail", status);
                    }


                    // check if the device is already opened, our App will just skip it
                    bool isAlreadyOpened = (flags & D2xxInterop.FT_FLAGS_OPENED) != 0;
                    if (skipAlreadyOpened && isAlreadyOpened)
                    {
                        // Already opened devices are dropped before their strings are read.
                        continue;
                    }

                    // convert byte[]s to C# strings
                    // found that using the utf8 encoder was alot easier than doing
                    // char* pDevASCII = (char*)gchDevices.AddrOfPinnedObject().ToPointer();
                    // Exception: strted getting "access violation reading 0xFFFFFFFF" exceptions once apps where closed
                    // So thought I'd try the different (& more c# friendly) tactic!
                    var serial = D2xxUtilz.BytesToText(serialAsChars);

                    // if the serial number is empty, then its an rs-232 compatible ft_device.
                    // ftdi_ft_ doesn't expose a remedy for this, only an error G_G.
                    if (serial.Length == 0)
                    {
                        // Devices with an empty serial number are always left out, whatever the
                        // flag says.
                        continue;
                    }

                    // found that with rs-232 ft_devices the description is the 
                    // same as with FT_ListDevices()
                    String description = D2xxUtilz.BytesToText(descriptionAsChars);

                    // get the com port name
                    var comPortName = GetComPortNameBySerial(serial);

                    // store the device instance and return it
                    ftDevices.Add(new D2xxDeviceInfo(description, serial, comPortName, isAlreadyOpened));



                }
            }
            return ftDevices;
        }


        /// <summary>
        /// Returns the first device with an exactly matching name, or null when none matches;
        /// devices with no port name all share the empty name.
        /// </summary>
        public D2xxDeviceInfo GetDeviceInfoByComPortName(string comPortName)
        {
            foreach (var device in this)
            {
                if (device.ComPortName == comPortName)
                {
                    return device;
                }
            }

            return null;
        }

        /// <summary>
        /// Reads the port name from the registry entry of the device; any failure, including a
        /// missing key, yields an empty string.
        /// </summary>
        private static string GetComPortNameBySerial(string serial)
        {
            string comName = "";
            try
            {
                // The key is built from a fixed vendor and product ID followed by the serial and
                // the letter A, so devices with other IDs never get a port name.
                string keyName = string.Format(@"SYSTEM\CurrentControlSet\Enum\FTDIBUS\VID_0403+PID_6001+{0}A", serial);
                using (RegistryKey rkFT = Registry.LocalMachine.OpenSubKey(keyName))
                {
                    var names = rkFT.GetSubKeyNames();
                    foreach (var name in names)
                    {
                        using (RegistryKey rk = rkFT.OpenSubKey(name + @"\Device Parameters"))
                        {
                            // Sometimes the wrong value might appears in registry (dirt left).
                            string portName = (string)rk?.GetValue("PortName");
                            // Missing keys, null or empty values are skipped and the next subkey is
                            // tried; the first non-empty one is kept.
                            if (portName != null && portName.Length > 0)
                            {
                                comName = portName;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {

            }

            return comName;
        }
    }
}
