/*
 * Settings form logic that talks to an I/O module through CFProtocol calls over the shared gIO
 * connection and mirrors the results into the form's controls. Each read returns a status code,
 * and controls are updated only when that status equals CFProtocol.NoError, so after a failed read
 * the previous display stays. Battery backup keeps one flag per channel in BatteryBackup:
 * GetBatteryBackup fills it from the module, and EnableBatteryBackup packs it back into a bit
 * mask. The activated flag makes EnableBatteryBackup ignore checkbox changes while
 * GetBatteryBackup is refreshing them.
 */
using System;
using System.Windows.Forms;

namespace LANNOTRA
{
    public partial class ModuleSettingsForm : System.Windows.Forms.Form
    {
        private void GetFreqTimeout()
        {
            short stat = 0;
            CmdDebug dbg = new CmdDebug("GetFreqTimeout");
            short timeout = 0;

            stat = CFProtocol.GetFreqTimeout_CF(gIO, ref dbg, ref timeout);
            if (stat == CFProtocol.NoError)
                txtFreqTimeout.Text = timeout.ToString();
        }

        private void ClearCnt(object sender, System.EventArgs e)
        {
            short stat = 0;
            // The button's Tag holds the counter index as text, so a null or non-numeric Tag
            // throws here.
            short index = short.Parse(((Button)sender).Tag.ToString());
            CmdDebug dbg = new CmdDebug("ClearCnt");

            // In offline mode nothing is sent, and the returned status is not checked in either
            // case.
            if (!OfflineFlag)
            {
                stat = CFProtocol.ClearCounter_CF(gIO, ref dbg, index);
            }
        }

        private void ReadDI()
        {
            // Both label arrays have exactly eight entries, so the loop below throws if
            // ChannelCount is greater than 8.
            Label[] lbDIVal = { lbDI0, lbDI1, lbDI2, lbDI3, lbDI4, lbDI5, lbDI6, lbDI7 };
            Label[] lbLPFVal = { lbDILPF0, lbDILPF1, lbDILPF2, lbDILPF3, lbDILPF4, lbDILPF5, lbDILPF6, lbDILPF7 };
            uint DIVal = 0, LPFVal = 0;
            byte[] DIArray = new byte[ChannelCount];
            byte[] LPFArray = new byte[ChannelCount];
            short stat = 0;
            CmdDebug dbg = new CmdDebug("GetDI_XOR_LPF");

            // One call fills both per-channel arrays: the plain input values and the low-pass
            // filtered values.
            stat = CFProtocol.ReadDI_XOR_LPF(gIO, ref dbg, ref DIVal, ref LPFVal, DIArray, LPFArray);
            if (stat == CFProtocol.NoError)
            {
                for (int i = 0; i < ChannelCount; i++)
                {
                    lbDIVal[i].Text = DIArray[i].ToString();
                    lbLPFVal[i].Text = LPFArray[i].ToString();
                }
            }
        }

        private void btnSetting_Click(object sender, System.EventArgs e)
        {
            try
            {
                short result = 0;

                // Remote connections that have an ini controller hand off to iniCtrl.ToRemote
                // instead of writing the module configuration directly.
                if (gIO.isRemote && iniCtrl != null)
                    iniCtrl.ToRemote();
                else
                {
                    result = ioConfig.UpdateModuleConfig(0);
                    // A nonzero result counts as failure: runFlag is cleared and the form closes
                    // without reloading.
                    if (result != 0)
                    {
                        runFlag = false;
                        this.Close();
                        return;
                    }
                    LoadConfig(gIO);
                }
            }
            catch (Exception err)
            {
                // Any exception is reported through EventCenter, so it does not escape the click
                // handler.
                EventCenter.Raise(err.Message, "Show type code error");
            }
        }

        private void LoadConfig(CIO io)
        {
            short stat = 0;
            gIO = io;
            //cboDataFormat
            if ((gIO.FF & 3) == 0)
            {
                useDataFormat = 0;
                cboDataFormat.SelectedIndex = gIO.FF & 3;
            }
            else
            {
                //modify the settings, if enter combination mode
                if ((gIO.FF & 3) == 3)
                {
                    // Low bits equal to 3 are rewritten to 2 (bit 0 cleared, bit 1 set) and sent
                    // to the module; for example, FF 0x07 leaves 0x06. The status in stat is not
                    // checked.
                    ioConfig.SetFFBit(0, 0);
                    ioConfig.SetFFBit(1, 1);

                    stat = ioConfig.UpdateModuleConfig(0);
                }
                // Low bits of 1, 2 or 3 all end up as combo index 1 with useDataFormat 2.
                cboDataFormat.SelectedIndex = 1;
                useDataFormat = 2;
            }
        }

        private void EnableBatteryBackup(object sender, System.EventArgs e)
        {
            short index;
            CheckBox ck;
            short value = 0;
            CmdDebug dbg = new CmdDebug("EnableBatteryBackup");
            short stat = 0;

            if (activated == true)
            {
                index = short.Parse(((CheckBox)sender).Tag.ToString());
                ck = (CheckBox)sender;
                if (ck.Checked == true)
                    BatteryBackup[index] = 1;
                else
                    BatteryBackup[index] = 0;
                for (int i = 0; i < ChannelCount; i++)
                {
                    // Channel i adds bit i, so with channels 0 and 2 enabled the mask is 1 + 4 =
                    // 5.
                    value += (short)(BatteryBackup[i] << i);
                }
                stat = CFProtocol.EnableBatteryBackup_CF(gIO, ref dbg, value);
                // Reading the state back makes the checkboxes show what the module accepted.
                if (stat == CFProtocol.NoError)
                    GetBatteryBackup();
            }
        }

        private void GetBatteryBackup()
        {
            short stat = 0;
            int value = 0;
            CheckBox[] ckEnBBackup = { ckEnBBackup0, ckEnBBackup1, ckEnBBackup2, ckEnBBackup3, ckEnBBackup4, ckEnBBackup5, ckEnBBackup6, ckEnBBackup7 };
            CmdDebug dbg = new CmdDebug("GetBatteryBackup");

            stat = CFProtocol.GetBatteryBackup_CF(gIO, ref dbg, ref value);
            if (stat == CFProtocol.NoError)
            {
                Protocol.toBinary((ushort)value, ChannelCount, BatteryBackup);
                // While activated is false, EnableBatteryBackup ignores the checkbox changes made
                // below, so refreshing does not write back to the module.
                activated = false;
                for (int i = 0; i < ChannelCount; i++)
                {
                    // Each BatteryBackup entry is one channel's flag, where 1 means backup is
                    // enabled.
                    if (BatteryBackup[i] == 1)
                        ckEnBBackup[i].Checked = true;
                    else
                        ckEnBBackup[i].Checked = false;
                }
                activated = true;
            }
        }

        private void statusBar_ParentChanged(object sender, System.EventArgs e)
        {
        }

        private void frm84_Deactivate(object sender, System.EventArgs e)
        {
        }

        protected override void Dispose(bool disposing)
        {
            // Designer components are released only on explicit disposal, and then the base form
            // disposes itself.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
    }
}
