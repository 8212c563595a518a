/*
 * Holds the known sequences, all given one shared database, and picks the sequence an input string
 * triggers. Get sends strings containing "input" to a regex parse and all others to a call-style
 * parse. Either path takes the first sequence that is satisfied by the database with the parsed
 * arguments and that matches the parsed name, grounds it with those arguments, and resets it.
 */
using PlotGraph;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Medium
{
    public class ActionSequences : List<Sequence>
    {
        Database database;
        public new void Add(Sequence sequence)
        {
            sequence.database = database;
            base.Add(sequence);
        }
        public ActionSequences(Database database)
        {
            this.database = database;
        }
        internal Sequence Get(string input)
        {
            Sequence result = null;
            if (input.Contains("input")) result = GetInput(input);
            else result = GetAction(input);

            if (result != null)
                result.Reset();

            return result;
        }
        Sequence GetInput(string input)
        {
            // Group b keeps the key part and group a the trailing arguments: "input jump 3" gives
            // b "input jump" and a ["3"], while the arrived, Selected, Key and Cancel forms
            // capture no arguments.
            Match match = Regex.Match(input, @"(?<b>input\s(?:arrived|exited)\s\S+\sposition\s\S+)|(?<b>input\s(?:Selected|Key)\s\S+)|(?<b>input\s(?:Cancel))|(?<b>input\s\S+)\s(?:(?<a>\S+)\s*)+");
            var args = GetArgs(match.Groups["a"].Captures);
            return this.FirstOrDefault(z => z.Satisfied(database, args.ToList()) && match.Groups["b"] != null && match.Groups["b"].Captures.Count > 0 && z.Matches(match.Groups["b"].Captures[0].Value))?.Ground(args);
        }
        Sequence GetAction(string input)
        {
            // Splits on parentheses and commas, so "open(door, key)" yields name "open" and, after
            // trimming, arguments "door" and "key".
            MatchCollection match = Regex.Matches(input, @"[^\(,\)]+");
            if (match.Count > 0)
            {
                var name = match[0].Value;
                var args = GetArgs(match);
                return this.FirstOrDefault(z => z.Satisfied(database, args.ToList()) && z.Matches(name))?.Ground(args);
            }
            else
                return null;
        }
        IEnumerable<string> GetArgs(MatchCollection captures)
        {
            // Starts at 1 because the first match is the action name.
            for (int i = 1; i < captures.Count; i++)
                yield return captures[i].Value.Trim();
        }
        IEnumerable<string> GetArgs(CaptureCollection captures)
        {
            for (int i = 0; i < captures.Count; i++)
                yield return captures[i].Value.Trim();
        }
    }
}
