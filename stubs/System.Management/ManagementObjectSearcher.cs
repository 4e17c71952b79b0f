// Stand-in for WMI, which Mono's System.Management does not implement. It holds only the members
// that VirtualComPort calls and answers "select * from Win32_SerialPort" from the table of plugged
// serial devices: Win32_SerialPort.txt in the temp folder, one device a line, DeviceID TAB
// PNPDeviceID. No file means no devices. Windows builds use the framework's System.Management.
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementObjectSearcher : IDisposable
    {
        private static readonly string SerialPortTable = Path.Combine(Path.GetTempPath(), "Win32_SerialPort.txt");

        private readonly string query;

        public ManagementObjectSearcher(string query)
        {
            this.query = query;
        }

        public ManagementObjectCollection Get()
        {
            if (!Regex.IsMatch(query, @"^\s*select\s+\*\s+from\s+Win32_SerialPort\s*$", RegexOptions.IgnoreCase))
                throw new NotSupportedException("Only 'select * from Win32_SerialPort' is answered here: " + query);

            var devices = new List<ManagementObject>();
            if (File.Exists(SerialPortTable))
            {
                foreach (string line in File.ReadAllLines(SerialPortTable))
                {
                    string[] columns = line.Split('\t');
                    if (columns.Length == 2)
                        devices.Add(new ManagementObject(columns[0], columns[1]));
                }
            }
            return new ManagementObjectCollection(devices);
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectCollection : IEnumerable<ManagementObject>, IDisposable
    {
        private readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            this.objects = objects;
        }

        public IEnumerator<ManagementObject> GetEnumerator()
        {
            return objects.GetEnumerator();
        }

        Collections.IEnumerator Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObject
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        internal ManagementObject(string deviceId, string pnpDeviceId)
        {
            properties["DeviceID"] = deviceId;
            properties["PNPDeviceID"] = pnpDeviceId;
        }

        public object this[string propertyName]
        {
            get { return properties[propertyName]; }
        }
    }
}
