// Stand-in de WMI fuera de Windows: la consulta a Win32_Process se responde desde /proc.
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace System.Management {
    public class ManagementObject {
        readonly Dictionary<string, object> props;
        public ManagementObject(Dictionary<string, object> props) { this.props = props; }
        public object this[string name] { get { return props[name]; } }
    }

    public class ManagementObjectSearcher : IDisposable {
        readonly HashSet<string> names = new HashSet<string>();
        public ManagementObjectSearcher(string query) {
            // Only Name='…' clauses are read and matched exactly against comm; the rest of the
            // query is ignored, unlike WMI, which evaluates the whole WQL query.
            foreach (Match m in Regex.Matches(query, "Name='([^']*)'")) names.Add(m.Groups[1].Value);
        }
        public IEnumerable<ManagementObject> Get() {
            foreach (var d in Directory.GetDirectories("/proc")) {
                uint pid; if (!uint.TryParse(Path.GetFileName(d), out pid)) continue;
                string comm, cl;
                try { comm = File.ReadAllText(d + "/comm").TrimEnd('\n'); cl = File.ReadAllText(d + "/cmdline"); }
                catch (IOException) { continue; } // el proceso ya terminó
                if (names.Contains(comm)) yield return new ManagementObject(new Dictionary<string, object> {
                    { "ProcessId", pid }, { "CommandLine", cl.TrimEnd('\0').Replace('\0', ' ') } });
            }
        }
        public void Dispose() { }
    }
}
