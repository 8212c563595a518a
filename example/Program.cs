using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Medium.Example
{
    /// <summary>
    /// Plays the engine and the planner: START and PLAN come from files, each line of standard
    /// input is an engine input or a character's planned action, and the commands are printed.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            var database = new Database();
            if (args.Length > 0)
                database.Initialize(File.ReadAllLines(args[0]).ToList());
            List<string> plan = args.Length > 1 ? File.ReadAllLines(args[1]).ToList() : null;
            if (plan != null)
                foreach (var command in database.Update(plan))
                    Console.WriteLine(command);

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var sequence = database.Get(line, plan);
                if (sequence == null)
                {
                    Console.WriteLine("Nothing handles '{0}'.", line);
                    continue;
                }
                List<UnityAction> actions;
                while ((actions = sequence.Next()) != null && actions.Count > 0)
                    foreach (var action in actions)
                        Console.WriteLine(action.dontwait ? action.command + " (dontwait)" : action.command);
            }
        }
    }
}
