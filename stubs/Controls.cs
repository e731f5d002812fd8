// Stand-in for the host program's configuration controls: they show and write the
// configuration (type code, data format) that the host holds for the module in the CIO.
using System;
using System.Drawing;
using System.Windows.Forms;
using LANNOTRA;

namespace IOModule
{
    public enum ioType
    {
        counter32 = 0x50,
        counter = 0x51,
    }

    public enum CounterType
    {
        CnT32_FUB,
    }

    public class ConfigCtrl : UserControl
    {
        public String assemName = typeof(ConfigCtrl).Assembly.GetName().Name;
        public String assemVer = typeof(ConfigCtrl).Assembly.GetName().Version.ToString();
        readonly CIO io;
        readonly Label lbConfig = new Label();

        public ConfigCtrl(CIO io, bool offline, bool supportParity, bool supportDelay, bool supportModbusEngineer, bool supportModuleTypeCode)
        {
            this.io = io;
            Size = new Size(600, 130);
            lbConfig.Location = new Point(3, 10);
            lbConfig.Size = new Size(590, 40);
            Controls.Add(lbConfig);
            ShowConfig();
        }

        void ShowConfig()
        {
            lbConfig.Text = io.module.ID + "  Type Code: " + io.TT.ToString("X2") + "  Data Format: " + io.FF.ToString("X2");
        }

        public void GetConfig(ref byte tt, ref byte ff)
        {
            tt = io.TT;
            ff = io.FF;
        }

        public void SetFFBit(int bit, int value)
        {
            if (value == 0)
                io.FF &= (byte)~(1 << bit);
            else
                io.FF |= (byte)(1 << bit);
            ShowConfig();
        }

        public short UpdateModuleConfig(byte input)
        {
            short result = io.WriteConfig();
            ShowConfig();
            return result;
        }
    }

    public class iniComment : UserControl
    {
        public String assemName = typeof(iniComment).Assembly.GetName().Name;
        public String assemVer = typeof(iniComment).Assembly.GetName().Version.ToString();
        readonly CIO io;

        public iniComment(CIO io)
        {
            this.io = io;
            Width = 266;
        }

        // writes the configuration the host holds to the remote module
        public void ToRemote()
        {
            io.WriteConfig();
        }
    }
}
