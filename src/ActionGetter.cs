/*
 * Turns an action name and its argument list into a format template, then fills that template with
 * caller-supplied values to give a single action call string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Medium;

namespace Medium
{
    internal class ActionGetter : IGetter
    {
        string value;
        public ActionGetter(string value, List<Argument> args)
        {
            string temp = string.Format("{0}(", value);
            foreach (var item in args)
            {
                // Numeric arguments become placeholders, so name "move" with arguments 0 and
                // "north" gives "move({0}, north)", and Get with ["x"] then yields "move(x,
                // north)".
                temp += int.TryParse(item.ToString(), out _) ? "{" + item.ToString() + "}" : item.ToString();
                temp += ", ";
            }
            if (temp.Contains(','))
                temp = temp.Substring(0, temp.Length - 2);
            temp += ")";
            this.value = temp;
        }
        public List<string> Get(List<string> list, Database database = null)
        {
            return (list != null) ?  new List<string>() { string.Format(value, list.ToArray()) } : new List<string>();
        }
    }
}
