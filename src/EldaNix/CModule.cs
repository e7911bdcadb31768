namespace EldaNix
{
    /// <summary>
    /// The module a panel works on.
    /// </summary>
    public class CModule
    {
        public string ID;
        public short doCh;
        public bool autoConfig;
        public bool remote8K;
        public byte address;
    }
}
