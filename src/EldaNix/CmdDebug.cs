namespace EldaNix
{
    /// <summary>
    /// One exchange with a module: its name, the command sent and the reply.
    /// </summary>
    public class CmdDebug
    {
        public string name;
        public string command;
        public string reply;

        public CmdDebug(string name)
        {
            this.name = name;
        }
    }
}
