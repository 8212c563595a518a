/*
 * Holds an action argument either as a positional index or as literal text; index -1 marks the
 * text form, and ToString returns whichever one is set.
 */
namespace Medium
{
    class Argument
    {
        readonly int index;
        readonly string content;
        public Argument(int index)
        {
            this.index = index;
        }
        public Argument(string content)
        {
            this.index = -1;
            this.content = content;
        }
        public override string ToString()
        {
            return index == -1 ? content : index.ToString();
        }
    }
}
