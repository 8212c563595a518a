namespace Medium
{
    /// <summary>
    /// One command for the engine, and whether the engine goes on without waiting for it to finish.
    /// </summary>
    public class UnityAction
    {
        public string command
        {
            get;
            private set;
        }

        public bool dontwait
        {
            get;
            private set;
        }

        public UnityAction(string command, bool dontwait)
        {
            this.command = command;
            this.dontwait = dontwait;
        }
    }
}
