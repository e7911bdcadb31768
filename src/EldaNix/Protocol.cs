using System.Globalization;

namespace EldaNix
{
    public class Protocol
    {
        /// <summary>
        /// Puts bit i of value into bits[i], for the first count bits.
        /// </summary>
        public static void toBinary(uint value, short count, byte[] bits)
        {
            for (int i = 0; i < count; i++)
            {
                bits[i] = (byte)((value >> i) & 1);
            }
        }

        /// <summary>
        /// Sends prefix, the module's address as two hex digits and body. Returns 0 when the reply
        /// is "!" and that address followed by digits hex digits, which are read into data;
        /// otherwise -1, and data is left as it was.
        /// </summary>
        public static short SendCommand(CIO io, ref CmdDebug cmdDebug, string prefix, string body, short digits, ref uint data)
        {
            string address = io.module.address.ToString("X2");
            uint value = 0;
            cmdDebug.command = prefix + address + body;
            cmdDebug.reply = io.Exchange(cmdDebug.command);

            if (cmdDebug.reply == null || cmdDebug.reply.Length != 3 + digits || !cmdDebug.reply.StartsWith("!" + address)
                || (digits > 0 && !uint.TryParse(cmdDebug.reply.Substring(3), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out value)))
            {
                return -1;
            }

            data = value;
            return 0;
        }
    }
}
