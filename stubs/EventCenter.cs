// Stand-in for the host program's library: its event hub, messages, settings and log files.
using System;
using System.IO;

namespace Automation
{
    public interface IPlugin
    {
        void Execute(LANNOTRA.CIO io, bool ifOffline);
    }
}

namespace LANNOTRA
{
    public static class EventCenter
    {
        public delegate void ConfigEventHandler(Int32 grade, String title, String message);
        public delegate void ExceptionHandler(String exceptionSource, String msg);
        public delegate void ProtocolChangedHandler(int protocol);

        public static event ConfigEventHandler doConfigEvent;
        public static event ExceptionHandler ExceptionEvent;
        public static event ProtocolChangedHandler ProtocolChangedEvent;

        public static void Raise(String exceptionSource, String msg)
        {
            ExceptionEvent?.Invoke(exceptionSource, msg);
        }

        internal static void Config(Int32 grade, String title, String message)
        {
            doConfigEvent?.Invoke(grade, title, message);
        }

        // The host brings its window for the module to the front; this stand-in has no such window.
        public static void ActivatedEvent(String id, IntPtr handle)
        {
        }
    }

    public static class Utility
    {
        public static String assemName = typeof(Utility).Assembly.GetName().Name;
        public static String assemVer = typeof(Utility).Assembly.GetName().Version.ToString();
        public static bool LogProtocol = false;

        // the firmware string read as hex
        public static Int32 ToFirmware(String firmware)
        {
            return Convert.ToInt32(firmware, 16);
        }
    }

    public static class IOModule
    {
        public static String assemName = typeof(IOModule).Assembly.GetName().Name;
        public static String assemVer = typeof(IOModule).Assembly.GetName().Version.ToString();
    }
}

namespace Utility
{
    public static class Var
    {
        public static String communicationConfigInfo = "The module went offline: check the communication settings.";
        public static String communicationConfigError = "Communication error: check the communication settings.";
        public static String possibleInitConfigInfo = "The module may be in its INIT configuration.";
    }

    public static class Document
    {
        public static String logPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log_report");

        // appends the line to the log file for that ID
        public static void TLog(String id, String line)
        {
            Directory.CreateDirectory(logPath);
            File.AppendAllText(Path.Combine(logPath, id + ".txt"), line + Environment.NewLine);
        }
    }

    public static class ModTable
    {
        // The host rebuilds its list of modules with Modbus registers; this stand-in keeps no such list.
        public static void UpdateModbusRegisterSupportModuleList()
        {
        }
    }
}
