namespace EldaNix
{
    /// <summary>
    /// The power-on and safe values of a module that keeps both in one 16-bit pair.
    /// </summary>
    public class AIProtocol
    {
        public static short GetPower_Safe_AI(CIO io, ref CmdDebug cmdDebug, ref ushort powerOn, ref ushort safe)
        {
            uint data = 0;
            short result = Protocol.SendCommand(io, ref cmdDebug, "~", "4A", 8, ref data);
            if (result == 0)
            {
                powerOn = (ushort)(data >> 16);
                safe = (ushort)data;
            }
            return result;
        }

        public static short SetPower_Safe_AI(CIO io, ref CmdDebug cmdDebug, ushort powerOn, ushort safe)
        {
            uint data = 0;
            return Protocol.SendCommand(io, ref cmdDebug, "~", "5A" + powerOn.ToString("X4") + safe.ToString("X4"), 0, ref data);
        }
    }
}
