/*
 * Maps input keys to match predicates. Each binding stores a full key, a target value and
 * functions that compute extra values from the database, and its name is the word after "input "
 * in the lowercased key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Medium
{
    class Bindings : List<Binding>
    {
        Database database;
        public Bindings(Database database)
        {
            this.database = database;
        }
        internal Bindings Add(string key, string value, params Func<Database, string>[] args)
        {
            this.Add(new Binding() { key = key, value = value, args = args, name = Regex.Match(key.ToLower(), @"(?<=input\s)\S+").Value });
            return this;
        }
        internal bool Contains(string key)
        {
            // Arrived, exited and selected keys must equal a stored key, ignoring case; other keys
            // need only share its name.
            if (key.ToLower().Contains("arrived") || key.ToLower().Contains("exited"))
                return this.Any(z => z.key.ToLower().Equals(key.ToLower()));
            else if (key.ToLower().Contains("selected"))
                return this.Any(z => z.key.ToLower().Equals(key.ToLower()));

            var keyString = Regex.Match(key.ToLower(), @"(?<=input\s)\S+").Value;
            return this.Any(z => z.name.Equals(keyString));
        }
        internal Func<string, bool> this[string key]
        {
            get
            {
                // An exact key hit without an asterisk tests equality; an asterisk value becomes a
                // prefix test, and a binding found by name alone is expanded by Process. First
                // throws when no name matches, and SingleOrDefault throws on duplicate keys.
                Binding binding = this.SingleOrDefault(z => z.key.ToLower().Equals(key.ToLower()));

                if (binding == null || binding.value.Contains("*"))
                {
                    if (binding == null)
                        binding = this.First(z => z.name.Equals(Regex.Match(key.ToLower(), @"(?<=input\s)\S+").Value));

                    if (binding.value.Contains("*"))
                        return a => a.StartsWith(binding.value.Replace("*", string.Empty).ToLower());
                    else
                        return a => a.Equals(Process(key, binding).ToLower());
                }
                else
                    return a => a.Equals(binding.value.ToLower());
            }
        }
        string Process(string key, Binding binding)
        {
            string result = binding.value;
            // {0} onward take the words after the name in the key, and remaining braces are filled
            // from the binding's functions, numbered after those words: value "go {0} {1}" with
            // key "input go north" and a function returning "fast" gives "go north fast".
            var args = Regex.Match(key, @"(?<=input\s\S+\s)(?:(?<args>\S+)\s*)+").Groups["args"];
            for (int i = 0; i < args.Captures.Count; i++)
                if (result.Contains("{" + i + "}"))
                    result = result.Replace("{" + i + "}", args.Captures[i].Value);

            int count = result.Count(z => z.Equals('{'));
            for (int i = 0; i < count; i++)
            {
                if (!(binding.args.Length > i))
                    throw new ArgumentOutOfRangeException("Not enough arguments have been provided for this binding '" + binding.key + "'");

                result = result.Replace("{" + (i + args.Captures.Count) + "}", binding.args[i].Invoke(database));
            }

            return result;
        }
    }
    class Binding
    {
        public string name { get; set; }
        public string key { get; set; }
        public string value { get; set; }
        public Func<Database, string>[] args { get; set; }
    }
}
