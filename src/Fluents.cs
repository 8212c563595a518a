/*
 * Holds named string flags with case-insensitive keys by lowercasing every key, and stores
 * booleans as bool.TrueString and bool.FalseString text.
 */
using System.Collections.Generic;

namespace Medium
{
    class Fluents : Dictionary<string, string>, ValueSet
    {
        /// <summary>
        /// Hides the base indexer, so reading an unknown key gives null instead of throwing, and
        /// writing lowercases the key first.
        /// </summary>
        public new string this[string key]
        {
            get
            {
                return ContainsKey(key.ToLower()) ? base[key.ToLower()] : null;
            }

            set
            {
                base[key.ToLower()] = value;
            }
        }

        /// <summary>
        /// Only the exact text "True" counts as true; a missing name gives false without adding an
        /// entry.
        /// </summary>
        public bool IsTrue(string name)
        {
            name = name.ToLower();
            if (ContainsKey(name))
                return this[name].Equals(bool.TrueString);
            return false;
        }

        /// <summary>
        /// An unknown name counts as false: it is recorded as "False" and the call returns true.
        /// </summary>
        public bool IsFalse(string name)
        {
            name = name.ToLower();
            if (ContainsKey(name))
                return this[name].Equals(bool.FalseString);
            else
            {
                Add(name, bool.FalseString);
                return true;
            }
        }

        /// <summary>
        /// Adds the entry under the lowercased name or overwrites the existing one; SetTrue and Set
        /// follow the same pattern.
        /// </summary>
        public void SetFalse(string name)
        {
            name = name.ToLower();
            if (!ContainsKey(name))
                Add(name, bool.FalseString);
            else
                this[name] = bool.FalseString;
        }

        public void SetTrue(string name)
        {
            name = name.ToLower();
            if (!ContainsKey(name))
                Add(name, bool.TrueString);
            else
                this[name] = bool.TrueString;
        }

        internal void Set(string key, string value)
        {
            key = key.ToLower();
            if (!ContainsKey(key))
                Add(key, value);
            else
                this[key] = value;
        }
    }
}
