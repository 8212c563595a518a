/*
 * Tracks which icon actions are enabled for each name and emits the command strings that enable
 * and disable them.
 */
using System.Collections.Generic;
using System.Linq;
using System;

namespace Medium
{
    public class Icons : Dictionary<string, List<string>>, ValueSet
    {
        public string Enable(string name, string action, string icon = "", string description = "", bool defaultIcon = true)
        {
            if (ContainsKey(name))
            {
                if (!this[name].Contains(action))
                    this[name].Add(action);
            }
            else
                Add(name, new List<string>() { action });
            return string.Format("EnableIcon({0}, {1}, {2}, '{3}', {4})", action, icon, name, description, defaultIcon.ToString());
        }

        internal List<string> DisableAll(string name)
        {
            if (ContainsKey(name))
            {
                // Commands are built before the list is cleared, so each recorded action gets one
                // DisableIcon line, and the name stays as a key with an empty list.
                var list = this[name].Select(z => string.Format("DisableIcon({0}, {1})", z, name)).ToList();
                this[name].Clear();
                return list;
            }
            else
                return new List<string>();
        }

        internal string Disable(string name, string icon)
        {
            if (ContainsKey(name))
            {
                this[name].Remove(icon);
                // The format puts the icon first: name "door" and icon "open" give
                // "DisableIcon(open, door)". Unknown names yield null.
                return string.Format("DisableIcon({1}, {0})", name, icon);
            }
            else
                return null;
        }
    }
}
