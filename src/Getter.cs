/*
 * Runs a stored delegate on arguments resolved from a grounded string list, and turns its result
 * into a list of strings.
 */
using System.Collections.Generic;
using System.Linq;
using System;

namespace Medium
{
    class Getter<TFunction> : IGetter where TFunction : class
    {
        dynamic function;
        List<Argument> args;
        internal Getter(TFunction function, List<Argument> args = null)
        {
            this.function = function;
            this.args = args ?? new List<Argument>();
        }

        public List<string> Get(List<string> list, Database database)
        {
            // Actions produce no commands, so null is returned after the call.
            if (function is Action<List<string>, Database>)
            {
                function(Arguments(list).ToList(), database);
                return null;
            }
            else
            {
                try
                {
                    dynamic d = function(Arguments(list).ToList(), database);
                    // A single string result is wrapped in a one-element list; any other result is
                    // returned as it is.
                    if (d is string)
                        return new List<string>() { d };
                    return d;
                }
                catch (ArgumentOutOfRangeException e)
                {
                    throw new Exception("It is possible that you have not specified enough arguments for this function: " + function.Method.ToString(), e);
                }

            }

        }

        internal IEnumerable<string> Arguments(List<string> list)
        {
            foreach (var item in args)
            {
                int i = 0;
                // Spec text that parses as an integer indexes the grounded list, so "1" with [a,
                // b] yields "b"; other specs pass through as literal text. An index past the end
                // throws, and Get rewraps that only for non-action delegates.
                if (int.TryParse(item.ToString(), out i))
                    yield return list[i];
                else
                    yield return item.ToString();
            }
        }
    }
}
