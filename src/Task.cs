using System;
using System.Collections.Generic;

namespace Medium
{
    /// <summary>
    /// One step of a sequence: a command text, or an action or function that gives commands.
    /// </summary>
    public class Task
    {
        IGetter getter;

        public bool dontwait
        {
            get;
            set;
        }

        internal Task(string text, List<Argument> args)
        {
            getter = new ActionGetter(text, args);
        }

        internal Task(Delegate function, List<Argument> args)
        {
            getter = new Getter<Delegate>(function, args);
        }

        internal List<string> Do(List<string> arguments, Database database)
        {
            return getter.Get(arguments, database);
        }
    }
}
