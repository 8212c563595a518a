/*
 * Extension helpers that lazily map items' name fields through a function and intern strings in a
 * shared table.
 */
using System.Collections.Generic;
using System;

namespace Medium
{
    public static class Extensions
    {
        public static IEnumerable<string> Foreach(this List<Item> list, Func<string,string> function)
        {
            foreach (var item in list)
            {
                yield return function(item["name"]);
            }
        }

        public static string GetString(this string value)
        {
            // The first use stores the value as its own entry, so later calls return that stored
            // instance.
            if (!Database.strings.ContainsKey(value))
                Database.strings.Add(value, value);
            return Database.strings[value];
        }
    }
}
