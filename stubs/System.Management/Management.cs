// Stand-in for System.Management (WMI), which throws NotImplementedException under Mono.
// Only ManagementClass("Win32_Process").GetInstances() and ManagementObject["Name"] are served,
// read from /proc. A program run by mono is named by its .exe, as Windows names it.
using System.Collections.Generic;
using System.IO;

namespace System.Management
{
    public class ManagementObject
    {
        private readonly Dictionary<string, object> _properties = new Dictionary<string, object>();

        public object this[string propertyName]
        {
            // Any name but Name throws KeyNotFoundException here, where System.Management throws
            // ManagementException.
            get { return _properties[propertyName]; }
        }

        internal ManagementObject(string name)
        {
            _properties["Name"] = name;
        }
    }

    public class ManagementClass
    {
        private readonly string _path;

        public ManagementClass(string path)
        {
            _path = path;
        }

        public List<ManagementObject> GetInstances()
        {
            if (_path != "Win32_Process")
                throw new NotSupportedException("only Win32_Process is served: " + _path);
            List<ManagementObject> instances = new List<ManagementObject>();
            foreach (string dir in Directory.GetDirectories("/proc"))
            {
                string name = processName(dir);
                if (name != null)
                    instances.Add(new ManagementObject(name));
            }
            return instances;
        }

        private static string processName(string dir)
        {
            int pid;
            if (!int.TryParse(Path.GetFileName(dir), out pid))
                return null;
            try
            {
                string[] argv = File.ReadAllText(Path.Combine(dir, "cmdline")).Split('\0');
                string program = Path.GetFileName(argv[0]);
                if (program.StartsWith("mono"))
                {
                    foreach (string arg in argv)
                        if (arg.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
                            return Path.GetFileName(arg);
                }
                // Other processes take /proc comm, which Linux cuts to 15 characters and gives
                // without .exe, unlike the Win32_Process Name.
                return File.ReadAllText(Path.Combine(dir, "comm")).TrimEnd('\n');
            }
            catch (IOException)
            {
                return null;
            }
            catch (UnauthorizedAccessException)
            {
                return null;
            }
        }
    }
}
