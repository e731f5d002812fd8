// The host's part: makes the CIO of an I-87084W on the module stand-in and opens the plug-in's dialog.
// Words on the command line set what the host knows: --offline --remote --auto-config --debug --log-protocol
using System;
using System.Linq;
using LANNOTRA;

namespace Example
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            bool ifOffline = args.Contains("--offline");
            CIO io = new CIO(new I87084W());
            io.module.ID = "I-87084W";
            io.module.Firmware = "A106";
            io.module.cfCh = I87084W.Channels;
            io.module.autoConfig = args.Contains("--auto-config");
            io.slotLocate = 1;
            io.isOffline = ifOffline;
            io.isRemote = args.Contains("--remote");
            io.ifDebug = (Int16)(args.Contains("--debug") ? 1 : 0);
            LANNOTRA.Utility.LogProtocol = args.Contains("--log-protocol");
            EventCenter.ExceptionEvent += (source, msg) => Console.WriteLine(source + ": " + msg);

            new Module84WPlugin().Execute(io, ifOffline);
        }
    }
}
