/*
 * Lists serial ports as a map from port number to display label, trying four ways in turn. First,
 * WMI device captions are matched to the port names. If that throws, plain "COMn" labels are built
 * from the parsed names. If that throws, the numbers are recovered by pulling out their digits.
 * The last fallback is a fixed COM1–COM16. Each of the first three ways adds COM1 when it finds no
 * ports. The Android method returns nothing, and Atol port discovery is handed to
 * WindowsAtolConfigurator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Threading.Tasks;
using Fiscal.Atol10;
using Fiscal.Atol10.Windows;
using Cydevel.Core.Features.Fiscal;

namespace Cydevel.Wpf.Features.Infrastructure
{
    internal sealed class WpfSerialPortService : ISerialPortService
    {
        public Dictionary<int, string> GetAvailablePortsWpf()
        {
            var availablePorts = new Dictionary<int, string>();

            try
            {
                // Picks Plug and Play devices whose caption contains "(COM".
                var searcher =
                    new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity WHERE Caption like '%(COM%'");

                var portNames = System.IO.Ports.SerialPort.GetPortNames();
                var captions = searcher
                    .Get().Cast<ManagementObject>()
                    .Select(p => p["Caption"].ToString()).ToList();

                foreach (var portName in portNames)
                {
                    // Remove(0, 3) drops the "COM" prefix, so "COM3" becomes key 3. The label is
                    // null when no caption contains the name. A suffix that is not a number throws
                    // here and moves on to the second attempt.
                    availablePorts[int.Parse(portName.Remove(0, 3))] = captions.FirstOrDefault(s => s.Contains(portName));
                }

                if (availablePorts.Count == 0)
                {
                    availablePorts[1] = $"COM{1}";
                }

                return availablePorts;
            }
            catch (Exception)
            {
                // The second attempt skips WMI and labels each port only by its number.
                try
                {
                    availablePorts.Clear();

                    var ports = System.IO.Ports.SerialPort.GetPortNames();
                    for (var index = 0; index < ports.Length; index++)
                    {
                        ports[index] = ports[index].Remove(0, 3);
                    }

                    // This throws if any suffix is not a plain integer, which moves on to the
                    // third attempt.
                    var portsInt = Array.ConvertAll(ports, int.Parse);

                    foreach (var port in portsInt)
                    {
                        availablePorts[port] = $"COM{port}";
                    }

                    if (availablePorts.Count == 0)
                    {
                        availablePorts[1] = $"COM{1}";
                    }

                    return availablePorts;
                }
                catch (Exception)
                {
                    try
                    {
                        availablePorts.Clear();

                        var portNames = System.IO.Ports.SerialPort.GetPortNames();
                        var list = new List<int>();

                        foreach (var s in portNames)
                        {
                            var comPrefix = "COM";
                            // Takes the text after the first "COM", so "COM7" gives "7". If "COM"
                            // is absent, IndexOf returns -1 and Substring starts at index 2.
                            var portNo = s.Substring(s.IndexOf(comPrefix) + comPrefix.Length);
                            list.Add(GetDigitsFromString(portNo));
                        }

                        foreach (var port in list)
                        {
                            availablePorts[port] = $"COM{port}";
                        }

                        if (availablePorts.Count == 0)
                        {
                            availablePorts[1] = $"COM{1}";
                        }

                        return availablePorts;
                    }
                    catch (Exception)
                    {
                        // The map was just cleared, so this check always passes and all sixteen
                        // defaults are added.
                        availablePorts.Clear();
                        if (availablePorts.Count == 0)
                        {
                            availablePorts[1] = $"COM{1}";
                            availablePorts[2] = $"COM{2}";
                            availablePorts[3] = $"COM{3}";
                            availablePorts[4] = $"COM{4}";
                            availablePorts[5] = $"COM{5}";
                            availablePorts[6] = $"COM{6}";
                            availablePorts[7] = $"COM{7}";
                            availablePorts[8] = $"COM{8}";
                            availablePorts[9] = $"COM{9}";
                            availablePorts[10] = $"COM{10}";
                            availablePorts[11] = $"COM{11}";
                            availablePorts[12] = $"COM{12}";
                            availablePorts[13] = $"COM{13}";
                            availablePorts[14] = $"COM{14}";
                            availablePorts[15] = $"COM{15}";
                            availablePorts[16] = $"COM{16}";
                        }
                        return availablePorts;
                    }
                }
            }
        }

        /// <summary>
        /// Joins every digit in the string and parses the result, so "7a1" gives 71. A string with
        /// no digits gives 1. A digit run too long for an int throws OverflowException, which moves
        /// on to the final fallback.
        /// </summary>
        private int GetDigitsFromString(string portName)
        {
            var output = string.Empty;
            var result = 1;

            for (var i = 0; i < portName.Length; i++)
            {
                if (char.IsDigit(portName[i]))
                {
                    output += portName[i];
                }
            }

            if (output.Length > 0)
            {
                result = int.Parse(output);
            }
            return result;
        }

        /// <summary>
        /// Returns an empty array on Windows.
        /// </summary>
        public int[][] GetAvailablePortsDroid()
        {
            return Array.Empty<int[]>();
        }

        public Task<AtolComPort> GetAtolComPortsWpf()
        {
            return WindowsAtolConfigurator.GetAtolComPorts();
        }
    }
}
