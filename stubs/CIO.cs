// Stand-in for the host program's library: the I/O object the host hands to a plug-in.
// It reaches the module stand-in (I87084W) and serves every protocol command on it.
using System;
using System.Collections.Generic;
using System.IO;

namespace LANNOTRA
{
    public class CModule
    {
        public String ID = String.Empty;
        public String Firmware = String.Empty;
        public bool ru87K = false;
        public bool autoConfig = false;
        public Int16 doCh = 0;
        public Int16 diCh = 0;
        public Int16 aiCh = 0;
        public Int16 cfCh = 0;
    }

    public class CmdDebug
    {
        internal String name, ask, answer;

        public CmdDebug(String name)
        {
            this.name = name;
        }
    }

    public class CIO
    {
        public CModule module = new CModule();
        public bool isRemote = false;
        public bool isOffline = false;
        public Int16 slotLocate = -1;
        public Int16 ifDebug = 0;
        public Int16 useInterface = 0;
        public Int16 usePort = 0;
        public Byte FF = 0;                 // data format the host holds for the module
        internal Byte TT = 0;               // type code the host holds for the module
        internal readonly I87084W device;
        readonly List<String> served = new List<String>();

        public CIO(I87084W device)
        {
            this.device = device;
            TT = device.TypeCode;
            FF = device.DataFormat;
        }

        // Fills dbg with what was asked and answered, keeps it for SaveServiceCmd when the
        // host logs the protocol, and reports it as a debug config event; null answers an error.
        internal short Serve(ref CmdDebug dbg, String ask, String answer)
        {
            dbg.ask = ask;
            dbg.answer = answer ?? "ERROR";
            if (Utility.LogProtocol)
                served.Add(dbg.name + "," + dbg.ask + "," + dbg.answer);
            EventCenter.Config(0, dbg.name, dbg.ask + " -> " + dbg.answer);
            return answer == null ? Protocol.ChannelError : Protocol.NoError;
        }

        // Writes the configuration the host holds to the module and reads it back.
        internal short WriteConfig()
        {
            device.TypeCode = TT;
            device.DataFormat = FF;
            TT = device.TypeCode;
            FF = device.DataFormat;
            return 0;
        }

        public void SaveServiceCmd(String path, String fileName, String id)
        {
            Directory.CreateDirectory(path);
            List<String> rows = new List<String>();
            foreach (String cmd in served)
                rows.Add(id + "," + cmd);
            File.WriteAllLines(Path.Combine(path, fileName), rows);
        }
    }
}
