/*
 * Stores named fields as string-producing functions that run on every read.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System;

namespace Medium
{
    /// <summary>
    /// This will be set as the contents of a button
    /// </summary>
    public class Item : Dictionary<string, Func<string>>
    {
        public Item(string name)
        {
            Add("name", name);
        }

        [IndexerName("Field")]
        public new string this[string name]
        {
            get
            {
                // A missing field reads as null instead of throwing.
                return ContainsKey(name) ? base[name].Invoke() : null;
            }
        }

        public Item Add(string name, string value)
        {
            // A fixed value is wrapped in a closure. Both Add overloads return the item so calls
            // can be chained, and a repeated name throws.
            base.Add(name, () => value);
            return this;
        }

        public Item Add(string name, Func<string> function)
        {
            base.Add(name, function);
            return this;
        }
    }
}
