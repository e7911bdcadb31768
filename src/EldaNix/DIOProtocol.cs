/*
 * Builds the module's digital-output command strings and passes each to Protocol.SendCommand,
 * which adds the module address, sends the command over the CIO and checks the reply. Reads decode
 * the hex reply into a word and, through toBinary, into one byte per channel for io.module.doCh
 * channels. Writes expect a bare "!" plus address as their reply. Every method returns 0 on
 * success and -1 on any failure, and sets its outputs only on success.
 */
namespace EldaNix
{
    /// <summary>
    /// The digital-output commands of a module.
    /// </summary>
    public class DIOProtocol
    {
        /// <summary>
        /// Sends "#", the address, "1", then the channel and the value as two hex digits each, so
        /// channel 2 set to 1 on address 01 gives "#0110201". Zero reply digits are expected, so
        /// only a reply of exactly "!01" counts as success.
        /// </summary>
        public static short WriteDOBit(CIO io, ref CmdDebug cmdDebug, short ch, byte value)
        {
            uint data = 0;
            return Protocol.SendCommand(io, ref cmdDebug, "#", "1" + ch.ToString("X2") + value.ToString("X2"), 0, ref data);
        }

        public static short WriteDO(CIO io, ref CmdDebug cmdDebug, uint doValue)
        {
            uint data = 0;
            return Protocol.SendCommand(io, ref cmdDebug, "@", doValue.ToString("X8"), 0, ref data);
        }

        /// <summary>
        /// doBit needs at least doCh entries; a reply "!0100000009" gives doValue 9 and doBit 1, 0,
        /// 0, 1 for the first four channels.
        /// </summary>
        public static short ReadDO(CIO io, ref CmdDebug cmdDebug, ref uint doValue, byte[] doBit)
        {
            short result = Protocol.SendCommand(io, ref cmdDebug, "$", "6", 8, ref doValue);
            if (result == 0)
            {
                Protocol.toBinary(doValue, io.module.doCh, doBit);
            }
            return result;
        }

        /// <summary>
        /// This and GetDOSafeValue read a stored word the same way ReadDO reads the outputs: eight
        /// hex digits, split into channel bits.
        /// </summary>
        public static short GetDOPowerON(CIO io, ref CmdDebug cmdDebug, ref uint powerOnValue, byte[] bits)
        {
            short result = Protocol.SendCommand(io, ref cmdDebug, "~", "4P", 8, ref powerOnValue);
            if (result == 0)
            {
                Protocol.toBinary(powerOnValue, io.module.doCh, bits);
            }
            return result;
        }

        public static short GetDOSafeValue(CIO io, ref CmdDebug cmdDebug, ref uint safeValue, byte[] bits)
        {
            short result = Protocol.SendCommand(io, ref cmdDebug, "~", "4S", 8, ref safeValue);
            if (result == 0)
            {
                Protocol.toBinary(safeValue, io.module.doCh, bits);
            }
            return result;
        }

        /// <summary>
        /// Sets the power-on value, which also enables it on the module.
        /// </summary>
        public static short SetDOPowerON(CIO io, ref CmdDebug cmdDebug, uint powerOnValue)
        {
            uint data = 0;
            return Protocol.SendCommand(io, ref cmdDebug, "~", "5P" + powerOnValue.ToString("X8"), 0, ref data);
        }

        public static short SetSafeValue(CIO io, ref CmdDebug cmdDebug, uint safeValue)
        {
            uint data = 0;
            return Protocol.SendCommand(io, ref cmdDebug, "~", "5S" + safeValue.ToString("X8"), 0, ref data);
        }

        /// <summary>
        /// status is 1 while the power-on value is enabled, 0 while it is disabled.
        /// </summary>
        public static short GetPowerONStatus(CIO io, ref CmdDebug cmdDebug, ref short status)
        {
            uint data = 0;
            // The reply carries a single hex digit, read as a value from 0 to 15.
            short result = Protocol.SendCommand(io, ref cmdDebug, "~", "6", 1, ref data);
            if (result == 0)
            {
                status = (short)data;
            }
            return result;
        }

        public static short DisablePowerOnValue(CIO io, ref CmdDebug cmdDebug)
        {
            uint data = 0;
            return Protocol.SendCommand(io, ref cmdDebug, "~", "60", 0, ref data);
        }

        /// <summary>
        /// The four reply digits hold group 0 in the high byte and group 1 in the low byte, so
        /// "0305" gives 3 and 5.
        /// </summary>
        public static short GetDOPWMMode(CIO io, ref CmdDebug cmdDebug, ref byte group0Index, ref byte group1Index)
        {
            uint data = 0;
            short result = Protocol.SendCommand(io, ref cmdDebug, "$", "P", 4, ref data);
            if (result == 0)
            {
                group0Index = (byte)(data >> 8);
                group1Index = (byte)data;
            }
            return result;
        }

        /// <summary>
        /// Each index goes out as two hex digits, so a byte of 255 is sent as "FF"; the module's
        /// reply decides whether it is accepted.
        /// </summary>
        public static short SetDOPWMMode(CIO io, ref CmdDebug cmdDebug, byte group0Index, byte group1Index)
        {
            uint data = 0;
            return Protocol.SendCommand(io, ref cmdDebug, "$", "P" + group0Index.ToString("X2") + group1Index.ToString("X2"), 0, ref data);
        }
    }
}
