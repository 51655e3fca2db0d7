using System;
using System.Collections.Generic;
using System.IO;

namespace Intuit.Dalvevik.Quicken.Interface.IniReader
{
    /// <summary>
    /// Reads an INI file once: "[section]" headers, "key=value" lines, ';' comments. Section and
    /// key names are matched without regard to case; a missing file, section or key gives the
    /// default.
    /// </summary>
    public class IniParser
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public IniParser(string path)
        {
            if (!File.Exists(path))
            {
                return;
            }
            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith(";"))
                {
                    continue;
                }
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }
                int equals = line.IndexOf('=');
                if (equals > 0)
                {
                    values[section + "\n" + line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
                }
            }
        }

        public string Read(string key, string section, string defaultValue)
        {
            string value;
            return values.TryGetValue(section + "\n" + key, out value) ? value : defaultValue;
        }
    }
}
