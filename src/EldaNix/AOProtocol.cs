namespace EldaNix
{
    public class AOProtocol
    {
        /// <summary>
        /// Reads the wiring word; status[i] is 1 where channel i is open.
        /// </summary>
        public static short GetChWiringStatus(CIO io, ref CmdDebug cmdDebug, ref uint word, byte[] status)
        {
            short result = Protocol.SendCommand(io, ref cmdDebug, "$", "W", 8, ref word);
            if (result == 0)
            {
                Protocol.toBinary(word, io.module.doCh, status);
            }
            return result;
        }
    }
}
