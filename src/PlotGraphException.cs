using System;

namespace PlotGraph
{
    /// <summary>
    /// Thrown when a planned action names something the story does not hold.
    /// </summary>
    public class PlotGraphException : Exception
    {
        public PlotGraphException(string message) : base(message)
        {
        }
    }
}
