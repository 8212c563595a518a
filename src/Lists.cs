/*
 * Keeps a list of items for each owner key and answers lookups over it: membership by name, field
 * or instance, field-based searches, and formatted AddToList commands.
 */
using System.Collections.Generic;
using System.Linq;
using System;

namespace Medium
{
    public class Lists : Dictionary<string, List<Item>>, ValueSet
    {
        /// <summary>
        /// Creates the owner's list on first use; the same item instance is not added twice to one
        /// owner.
        /// </summary>
        public void Add(string subject, Item content)
        {
            if (ContainsKey(subject))
            {
                if (!this[subject].Contains(content))
                    this[subject].Add(content);
            }
            else
                Add(subject, new List<Item>() { content });
        }

        public void Remove(string subject, Item content)
        {
            if (ContainsKey(subject))
                this[subject].Remove(content);
        }

        public bool Contains(string owner, string item)
        {
            if (ContainsKey(owner))
                return this[owner].Any(z => z["name"].Equals(item));
            else
                return false;
        }

        public bool Contains(string owner, string field, string value)
        {
            if (ContainsKey(owner))
                return this[owner].Any(z => z.ContainsKey(field) && z[field].Equals(value));
            else
                return false;
        }

        public bool Contains(string owner, Item content)
        {
            if (ContainsKey(owner))
                return this[owner].Contains(content);
            else
                return false;
        }

        internal List<string> GetAddToListActions(string owner)
        {
            if (!ContainsKey(owner))
                return null;
            // An item named "key" with description "Opens it" gives "AddToList(key, 'Opens it')";
            // a missing description prints as empty text.
            return this[owner].Select(z => string.Format("AddToList({0}, '{1}')", z["name"], z["description"])).ToList();
        }

        internal List<Item> Get(string owner)
        {
            if (!ContainsKey(owner))
                return null;
            return this[owner];
        }

        internal string Get(string field, string owner, string matchingField, string matchingValue)
        {
            // Returns the name of the first item whose matching field equals the value; a missing
            // owner or no match gives the literal "NotFound".
            var list = ContainsKey(owner) ? this[owner] : null;
            if (list != null)
            {
                var item = list.FirstOrDefault(z => z[matchingField] != null && z[matchingField].Equals(matchingValue));
                if (item != null)
                    return item["name"];
            }
            return "NotFound";
        }
    }
}
