/*
 * Named input holder whose name is the given text prefixed with "input ", plus an attached
 * sequence.
 */
namespace Medium
{
    public class Input
    {
        public string name
        {
            get;
            private set;
        }

        public Sequence sequence
        {
            get;
            set;
        }


        public Input(string text)
        {
            name = string.Format("input {0}", text);
        }
    }
}
