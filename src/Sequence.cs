/*
 * Models a rule as an ordered list of tasks that run one at a time. Builder methods add tasks and
 * turn argument names into positions in the rule's parameter list. Ground fixes the actual values,
 * and Next runs the tasks in order against those values and the database, returning commands as
 * UnityAction objects. The copy constructor lets one template be grounded several times.
 */
using System.Collections.Generic;
using System.Linq;
using System;

namespace Medium
{
    /// <summary>
    /// This will store all tasks of a rule in the database
    /// </summary>
    public class Sequence : List<Task>
    {
        public string name
        {
            get;
            set;
        }

        public Database database
        {
            get;
            set;
        }

        /// <summary>
        /// Position of the next task to run; Next advances it, and Reset or reaching the end sets
        /// it back to zero.
        /// </summary>
        int current = 0;


        /// <summary>
        /// The index of the main task that triggers the rule
        /// </summary>
        public int primary = -1;

        /// <summary>
        /// Copies the argument lists but shares the task objects and delegates, and starts at the
        /// first task; the copied index delegate still reads the source sequence's parameter list.
        /// </summary>
        public Sequence(Sequence sequence)
        {
            name = sequence.name;
            groundedArguments = new List<string>(sequence.groundedArguments);
            primary = sequence.primary;
            args = new List<string>(sequence.args);
            index = sequence.index;
            condition = sequence.condition;
            database = sequence.database;
            foreach (var item in sequence)
            {
                Add(item);
            }
        }

        List<string> args;
        List<string> groundedArguments;

        #region Index and Condition

        Func<string[], List<Argument>> index;

        /// <summary>
        /// Decides whether the rule applies for a database and a grounded argument list; it
        /// defaults to always true.
        /// </summary>
        Func<Database, List<string>, bool> condition;

        #endregion

        public Sequence(string name, params string[] args)
        {
            this.name = name;
            groundedArguments = new List<string>();
            this.args = args.ToList();
            condition = (a,b) => true;
            // Maps each name to an Argument: a declared parameter becomes its position, and
            // anything else stays literal. With parameters (who, what), the names what and door
            // give position 1 and the literal door.
            index = (string[] list) => list.Select(z => this.args.IndexOf(z) > -1 ? new Argument(this.args.IndexOf(z)) : new Argument(z)).ToList();
        }

        internal Sequence If(Func<Database, bool> condition)
        {
            this.condition = (a, b) => condition(a);
            return this;
        }

        internal Sequence If(Func<Database, List<string>, bool> condition)
        {
            this.condition = condition;
            return this;
        }

        /// <summary>
        /// A condition that indexes past the grounded arguments counts as unsatisfied instead of
        /// throwing.
        /// </summary>
        internal bool Satisfied(Database database, List<string> list)
        {
            try
            {
                return condition(database, list);
            }
            catch (ArgumentOutOfRangeException)
            {
                return false;
            }
        }

        public Sequence Ground(IEnumerable<string> args)
        {
            groundedArguments = args.Select(z => z.Trim()).ToList();
            return this;
        }

        public void Reset()
        {
            current = 0;
        }

        public bool Matches(string input)
        {
            return name.ToLower().Equals(input.ToLower());
        }

        public Sequence DontWait()
        {
            // Marks only the most recently added task; calling this on an empty sequence throws.
            this.Last().dontwait = true;
            return this;
        }

        public Sequence Add(string text, bool isPrimary = false, params string[] args)
        {
            // Only the first task flagged primary is recorded, at the index it is about to take.
            if (isPrimary && primary == -1)
                primary = Count;
            Add(new Task(text, index(args)));
            return this;
        }

        public Sequence Add(Action<List<string>, Database> action, params string[] args)
        {
            Add(new Task(action, index(args)));
            return this;
        }

        public Sequence Add(Func<List<string>, Database, List<string>> function, bool isPrimary = false, params string[] args)
        {
            if (isPrimary && primary == -1)
                primary = Count;
            Add(new Task(function, index(args)));
            return this;
        }

        public Sequence Add(Func<List<string>, Database, string> function, bool isPrimary = false, params string[] args)
        {
            if (isPrimary && primary == -1)
                primary = Count;
            Add(new Task(function, index(args)));
            return this;
        }

        /// <summary>
        /// Skips tasks that give no commands, null, or an empty first command until one does or the
        /// end is reached; at the end it resets to zero and gives null.
        /// </summary>
        public List<UnityAction> Next()
        {
            List<string> activities = null;
            do
            {
                if (current >= Count)
                {
                    current = 0;
                    activities = null;
                    break;
                }
                else
                {
                    var task = this[current++];
                    activities = task.Do(groundedArguments, database);
                }
            }
            while (activities == null || activities.Count == 0 || activities[0].Equals(string.Empty));
            // current - 1 is the task that produced these commands, so its dontwait flag applies
            // to every command, and each command is trimmed.
            return activities == null ? null : activities.Select(z => new UnityAction(z.Trim(), this[current - 1].dontwait)).ToList();
        }

        public override string ToString()
        {
            // With name Move and grounded args a and b this builds "move(a, b)"; the trailing ", "
            // is cut only if a comma was added, giving "move()" with no arguments.
            string ret = string.Format("{0}(", name.ToLower());
            foreach (var arg in groundedArguments)
            {
                ret += arg;
                ret += ", ";
            }
            if (ret.Contains(','))
                ret = ret.Substring(0, ret.Length - 2);
            ret += ")";
            return ret;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
