using System;

namespace EldaNix
{
    /// <summary>
    /// Hands messages from the panels to whoever shows them.
    /// </summary>
    public class EventCenter
    {
        public static event Action<string, string> Raised;

        public static void Raise(string message, string title)
        {
            Action<string, string> raised = Raised;
            if (raised != null)
            {
                raised(message, title);
            }
        }
    }
}
