/*
 * Sets one key in one section of an INI file by reading every line, rewriting a matching key in
 * place or inserting a new one at the end of its section, and writing the whole file back on each
 * call. Section and key names match ignoring case and surrounding spaces.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace CLCore
{
    // Writes keys into an INI file in managed code, leaving every other line as it was.
    public class IniManager
    {
        private readonly string _path;
        private readonly string _section;

        public IniManager(string path, string section)
        {
            _path = path;
            _section = section;
        }

        public void Write(string section, string key, string value)
        {
            // A null section falls back to the one given to the constructor.
            section = section ?? _section;
            var lines = File.Exists(_path) ? new List<string>(File.ReadAllLines(_path)) : new List<string>();
            int sectionStart = -1;
            int insertAt = lines.Count;
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    // The first header after the target section ends the search, so keys in later
                    // sections are never matched.
                    if (sectionStart >= 0)
                    {
                        insertAt = i;
                        break;
                    }
                    if (string.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase))
                        sectionStart = i;
                    continue;
                }

                int equals = line.IndexOf('=');
                if (sectionStart >= 0 && equals > 0 &&
                    string.Equals(line.Substring(0, equals).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    // The line is rewritten with the caller's key spelling and no spaces around
                    // '='.
                    lines[i] = key + "=" + value;
                    File.WriteAllLines(_path, lines);
                    return;
                }
            }

            if (sectionStart < 0)
            {
                lines.Add("[" + section + "]");
                sectionStart = lines.Count - 1;
                insertAt = lines.Count;
            }
            // A new key goes after the section's last line, before any blank lines that part it
            // from the next section.
            while (insertAt > sectionStart + 1 && lines[insertAt - 1].Trim().Length == 0)
                insertAt--;
            // With lines "[A]", "x=1", "", "[B]", writing A/y=2 sets insertAt to 3, steps back
            // over the blank to 2, and gives "[A]", "x=1", "y=2", "", "[B]".
            lines.Insert(insertAt, key + "=" + value);
            File.WriteAllLines(_path, lines);
        }
    }
}
