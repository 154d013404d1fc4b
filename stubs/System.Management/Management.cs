// Stand-in for WMI (System.Management), which exists only on Windows.
// It answers the two classes ConsoleSNCheck asks for from the Linux DMI files that the firmware reports:
// /sys/class/dmi/id, or the folder that the environment variable DMI_DIR names.
using System.Collections.Generic;
using System.IO;

namespace System.Management
{
    public class ManagementClass
    {
        // WMI class -> its properties -> the DMI file that holds each
        static readonly Dictionary<string, Dictionary<string, string>> DmiFiles = new Dictionary<string, Dictionary<string, string>>
        {
            ["Win32_ComputerSystem"] = new Dictionary<string, string> { ["Model"] = "product_name" },
            ["Win32_BIOS"] = new Dictionary<string, string> { ["SerialNumber"] = "product_serial" },
        };

        readonly string sClassName;

        public ManagementClass(string path)
        {
            // path: \\machine\root\cimv2:ClassName
            sClassName = path.Substring(path.LastIndexOf(':') + 1);
        }

        public ManagementObjectCollection GetInstances()
        {
            string sDmiDir = Environment.GetEnvironmentVariable("DMI_DIR") ?? "/sys/class/dmi/id";
            ManagementObjectCollection moc = new ManagementObjectCollection();
            if (Directory.Exists(sDmiDir))
            {
                ManagementObject mo = new ManagementObject();
                foreach (KeyValuePair<string, string> property in DmiFiles[sClassName])
                {
                    mo.Properties[property.Key] = new PropertyData(Path.Combine(sDmiDir, property.Value));
                }
                moc.Add(mo);
            }
            return moc;
        }
    }

    public class ManagementObjectCollection : List<ManagementObject>
    {
    }

    public class ManagementObject
    {
        public Dictionary<string, PropertyData> Properties { get; } = new Dictionary<string, PropertyData>();
    }

    public class PropertyData
    {
        readonly string sFile;

        /// <summary>
        /// Only keeps the path: Value reads the file again at each access, unlike WMI, which gives
        /// the value fetched with the instance.
        /// </summary>
        public PropertyData(string file)
        {
            sFile = file;
        }

        // The file's text without its line end; null when the firmware does not report it
        public object Value => File.Exists(sFile) ? File.ReadAllText(sFile).TrimEnd('\n') : null;
    }
}
