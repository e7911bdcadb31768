/*
 * Parses the command line into a CModule and a CIO, connects unless offline, and shows one DOCtrl
 * panel in a form that polls the module once a second. Message boxes for the panel's reports are
 * wired through EventCenter before the panel exists. Exit code 1 means bad usage or a failed
 * connection; 0 is returned after the form closes.
 */
using System;
using System.Globalization;
using System.Windows.Forms;

using EldaNix;

namespace LANNOTRA
{
    /// <summary>
    /// Starts the DO panel against one module:
    /// DOCtrl.exe &lt;host:port | offline&gt; &lt;address hex&gt; &lt;moduleID&gt; &lt;doCh&gt; [remote8K] [autoConfig] [useProtocol]
    /// </summary>
    public class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length < 4)
            {
                Console.Error.WriteLine("usage: DOCtrl.exe <host:port | offline> <address hex> <moduleID> <doCh> [remote8K] [autoConfig] [useProtocol]");
                return 1;
            }

            CModule module = new CModule();
            // The address is parsed as hex and the channel count as decimal; these parses sit
            // outside the try below.
            module.address = byte.Parse(args[1], NumberStyles.AllowHexSpecifier);
            module.ID = args[2];
            module.doCh = short.Parse(args[3]);
            // Optional flags are matched exactly from the fifth argument on, in any order, and any
            // other word there is ignored.
            module.remote8K = Array.IndexOf(args, "remote8K", 4) >= 0;
            module.autoConfig = Array.IndexOf(args, "autoConfig", 4) >= 0;

            CIO io = new CIO();
            io.module = module;
            io.useProtocol = Array.IndexOf(args, "useProtocol", 4) >= 0 ? 1 : 0;
            io.isOffline = args[0] == "offline";

            if (!io.isOffline)
            {
                try
                {
                    // A missing port makes hostPort[1] throw, which lands in the catch just as a
                    // refused connection does.
                    string[] hostPort = args[0].Split(':');
                    io.Open(hostPort[0], int.Parse(hostPort[1]));
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("cannot open " + args[0] + ": " + ex.Message);
                    return 1;
                }
            }

            // Subscribed before the panel is built because its constructor can already report, as
            // a failed start does.
            EventCenter.Raised += (message, title) => MessageBox.Show(message, title);

            Form form = new Form();
            form.Text = module.ID;
            DOCtrl panel = new DOCtrl(io, io.isOffline);
            // The panel sizes itself to its channels; growing it shows the 7046 lists beside them.
            panel.AutoSize = true;
            form.AutoSize = true;
            form.Controls.Add(panel);

            // A Windows Forms timer ticks on the UI thread, so each refresh and its exchanges,
            // which can wait up to the one-second receive timeout, hold up the form while they
            // run.
            Timer timer = new Timer();
            timer.Interval = 1000;
            timer.Tick += (sender, e) => panel.UpdateDO();
            timer.Start();

            Application.Run(form);
            return 0;
        }
    }
}
