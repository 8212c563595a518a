/*
 * Loads key=value pairs from a text file when it exists, and looks values up by a key built like a
 * call signature.
 */
using System.Collections.Generic;
using System;
using System.IO;

namespace Medium
{
    class Fields : Dictionary<string, string>
    {
        string path = "fields.txt";
        public Fields()
        {
            if (File.Exists(path))
                foreach (string line in File.ReadAllLines(path))
                {
                    string[] l = line.Split('=');
                    Add(l[0], l[1]);
                }
        }

        internal string Get(string type, params string[] args)
        {
            // For Get("move", "a", "b") the key is "move(a, b)", and with no args it is "move()".
            // A key that is not in the table makes the base indexer throw.
            string key = string.Format("{0}(", type);
            for (int i = 0; i < args.Length; i++)
            {
                key += args[i];

                if (i < args.Length - 1)
                    key += ", ";
            }
            key += ")";
            return this[key];
        }
    }
}
