/*
 * Persists key/value text pairs in a file beside the entry assembly, loading them at construction
 * and appending each new pair as it is added.
 */
using System.Collections.Generic;
using System;
using System.IO;

namespace Medium
{
    public class Strings : Dictionary<string, string>
    {
        const string delimiter = "@";

        string path = "strings.txt";
        public Strings()
        {
            string dir = new FileInfo(System.Reflection.Assembly.GetEntryAssembly().Location).Directory.FullName;
            path = Path.Combine(dir, path);
            if (!File.Exists(path))
                File.Create(path).Close();
            var list = File.ReadAllLines(path);
            foreach (var item in list)
            {
                // Splits at the first '@' only, so values may contain '@'; lines without one are
                // skipped, and the earliest line for a key wins.
                string[] split = item.Split(new string[] { delimiter }, 2, StringSplitOptions.None);
                if (split.Length > 1 && !ContainsKey(split[0]))
                    base.Add(split[0], split[1]);
            }
        }

        public new void Add(string key, string value)
        {
            base.Add(key, value);
            File.AppendAllLines(path, new List<string> { string.Format("{0}{1}{2}", key, delimiter, value) });
        }
    }
}
