/*
 * Shows and edits the counter and frequency settings of an eight-channel I/O module reached
 * through a CIO object, and polls its live counter values and overflow flags. The constructor
 * builds the UI, subscribes to EventCenter events and calls ConfigID, which embeds a ConfigCtrl on
 * the first tab and locks the editors when the module auto-configures online. frm84_Load then
 * fills the About list, reads the channel configuration and sets the title. The first Activated
 * event starts RunMonitor on the UI thread, which loops until runFlag is cleared by Exit, Closing
 * or a grade-2 config event. frm84_Closing stops the loop and removes the event subscriptions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using System.Reflection;
using System.Net.NetworkInformation;
using Utility;
using IOModule;

namespace LANNOTRA
{
    public partial class ModuleSettingsForm : Form
    {
        /// <summary>
        /// Created only for a remote module, or a module in a slot (slotLocate &gt;= 0) that is not
        /// ru87K, so it can stay null; LoadVer checks for null before using it.
        /// </summary>
        iniComment iniCtrl;
        /// <summary>
        /// Created in ConfigID and placed on the first tab page; it fills useTT and useFF, and
        /// cboDataFormat_SelectedIndexChanged writes the FF bits through it.
        /// </summary>
        ConfigCtrl ioConfig;
        /// <summary>
        /// Static, so every instance of this form shares one CIO; constructing another form
        /// replaces the value seen by all of them.
        /// </summary>
        static private CIO gIO;

        /// <summary>
        /// The first page hosts ioConfig; the page named tbEvent is removed in ConfigID when
        /// gIO.ifDebug is 0.
        /// </summary>
        private TabControl tab84;
        private TabPage tbConfiguration;
        private TabPage tbCntVal;
        private TabPage tbXORLPF;
        private TabPage tbPrsetMax;
        private TabPage tbEvent;
        private TabPage tbAbout;
        private CheckBox ckLogOption;
        private Button btnSaveEvent;
        private ListBox lstEvent;
        private Button btnClear;
        private ListBox lstAbout;
        private StatusBar statusBar;
        private Button btnExit;
        private Label lbOVF1;
        private Label lbValue;
        private ComboBox cboChMode1;
        private Button btnClr1;
        private TextBox txtVal1;
        private CheckBox ckCh1;
        private Label lbOVF0;
        private Label lbCntMode;
        private ComboBox cboChMode0;
        private Button btnClr0;
        private TextBox txtVal0;
        private CheckBox ckCh0;
        private Label lbOVF2;
        private Label lbOverflow;
        private ComboBox cboChMode2;
        private Button btnClr2;
        private TextBox txtVal2;
        private CheckBox ckCh2;
        private Label lbOVF7;
        private ComboBox cboChMode7;
        private Button btnClr7;
        private TextBox txtVal7;
        private CheckBox ckCh7;
        private Label lbOVF6;
        private ComboBox cboChMode6;
        private Button btnClr6;
        private TextBox txtVal6;
        private CheckBox ckCh6;
        private Label lbOVF5;
        private ComboBox cboChMode5;
        private Button btnClr5;
        private TextBox txtVal5;
        private CheckBox ckCh5;
        private Label lbOVF4;
        private ComboBox cboChMode4;
        private Button btnClr4;
        private TextBox txtVal4;
        private CheckBox ckCh4;
        private Label lbOVF3;
        private ComboBox cboChMode3;
        private Button btnClr3;
        private TextBox txtVal3;
        private CheckBox ckCh3;
        private Label lbX5;
        private Label lbLU5;
        private TextBox txtLPF5;
        private CheckBox ckLPF5;
        private CheckBox ckXOR5;
        private Label lbX4;
        private Label lbLU4;
        private TextBox txtLPF4;
        private CheckBox ckLPF4;
        private CheckBox ckXOR4;
        private Label lbX3;
        private Label lbLU3;
        private TextBox txtLPF3;
        private CheckBox ckLPF3;
        private CheckBox ckXOR3;
        private Label lbX2;
        private Label lbLU2;
        private TextBox txtLPF2;
        private CheckBox ckLPF2;
        private CheckBox ckXOR2;
        private Label lbX1;
        private Label lbLU1;
        private TextBox txtLPF1;
        private CheckBox ckLPF1;
        private CheckBox ckXOR1;
        private Label lbX0;
        private Label lbLU0;
        private TextBox txtLPF0;
        private CheckBox ckLPF0;
        private CheckBox ckXOR0;
        private Label lbX6;
        private Label lbLU6;
        private TextBox txtLPF6;
        private CheckBox ckLPF6;
        private CheckBox ckXOR6;
        private Label lbX7;
        private Label lbLU7;
        private TextBox txtLPF7;
        private CheckBox ckLPF7;
        private CheckBox ckXOR7;
        private CheckBox ckStopOnOV7;
        private TextBox txtMax7;
        private TextBox txtPreset7;
        private CheckBox ckStopOnOV6;
        private TextBox txtMax6;
        private TextBox txtPreset6;
        private CheckBox ckStopOnOV5;
        private TextBox txtMax5;
        private TextBox txtPreset5;
        private CheckBox ckStopOnOV4;
        private TextBox txtMax4;
        private TextBox txtPreset4;
        private CheckBox ckStopOnOV3;
        private TextBox txtMax3;
        private TextBox txtPreset3;
        private CheckBox ckStopOnOV2;
        private TextBox txtMax2;
        private TextBox txtPreset2;
        private CheckBox ckStopOnOV1;
        private TextBox txtMax1;
        private TextBox txtPreset1;
        private CheckBox ckStopOnOV0;
        private TextBox txtMax0;
        private TextBox txtPreset0;
        private Label lbMax;
        private Label lbPreset;
        private Label lbPM7;
        private Label lbPM6;
        private Label lbPM5;
        private Label lbPM4;
        private Label lbPM3;
        private Label lbPM2;
        private Label lbPM1;
        private Label lbPM0;
        private Label lbFreqFormat;
        private ComboBox cboDataFormat;
        private Button btnLPF7;
        private Button btnLPF6;
        private Button btnLPF5;
        private Button btnLPF4;
        private Button btnLPF3;
        private Button btnLPF2;
        private Button btnLPF1;
        private Button btnLPF0;
        private Button btnPresetMax7;
        private Button btnPresetMax6;
        private Button btnPresetMax5;
        private Button btnPresetMax4;
        private Button btnPresetMax3;
        private Button btnPresetMax2;
        private Button btnPresetMax1;
        private Button btnPresetMax0;
        private TextBox txtFreqTimeout;
        private Label lbFreqTimeout;
        private Button btnFreqTimeout;
        private Label lbFUTimeout;
        private Label lbDI7;
        private Label lbDI6;
        private Label lbDI5;
        private Label lbDI4;
        private Label lbDI3;
        private Label lbDI2;
        private Label lbDI1;
        private Label lbDI0;
        private ComboBox cboFreqMode0;
        private ComboBox cboFreqMode7;
        private ComboBox cboFreqMode6;
        private ComboBox cboFreqMode5;
        private ComboBox cboFreqMode4;
        private ComboBox cboFreqMode3;
        private ComboBox cboFreqMode2;
        private ComboBox cboFreqMode1;
        private Label label7;
        private Label lbDILPF7;
        private Label lbDILPF6;
        private Label lbDILPF5;
        private Label lbDILPF4;
        private Label lbDILPF3;
        private Label lbDILPF2;
        private Label lbDILPF1;
        private Label lbDILPF0;
        private Label lbDIXORLPF;
        private Label lbDIXOR;
        private Button btnSetting;
        private CheckBox ckEnBBackup7;
        private CheckBox ckEnBBackup6;
        private CheckBox ckEnBBackup5;
        private CheckBox ckEnBBackup4;
        private CheckBox ckEnBBackup3;
        private CheckBox ckEnBBackup2;
        private CheckBox ckEnBBackup1;
        private CheckBox ckEnBBackup0;

        /// <summary>
        /// Filled from the executing assembly in the constructor and listed first in the About tab
        /// by LoadVer.
        /// </summary>
        public String assemName = String.Empty;
        public String assemVer = String.Empty;
        /// <summary>
        /// Set on the first Activated event so RunMonitor is started only once; it also gates
        /// OnConfigEvent and the data format handler.
        /// </summary>
        bool frmActivated = false;
        /// <summary>
        /// Gates the message boxes in OnExceptionMessage and the data format handler; it is held
        /// false during frm84_Load and cleared again on Exit and Closing.
        /// </summary>
        bool activated = false;
        /// <summary>
        /// Loop condition of RunMonitor, cleared by Exit, Closing, a grade-2 config event or an
        /// exception thrown out of the loop.
        /// </summary>
        bool runFlag = false;
        /// <summary>
        /// When true, ReadCnt, ClearDICnt and ReadCF make no protocol calls and return 0.
        /// </summary>
        bool OfflineFlag = false;

        /// <summary>
        /// Filled by reference from ioConfig.GetConfig in ConfigID.
        /// </summary>
        byte useTT = 0;
        byte useFF = 0;

        bool multiTypeCode = false;
        /// <summary>
        /// 0 makes ReadCF read channels of type ioType.counter as a float frequency; any other
        /// value reads them as 32-bit counts.
        /// </summary>
        Int16 useDataFormat = 0;

        /// <summary>
        /// Per-channel arrays indexed 0 to 7, matching the eight rows of per-channel controls;
        /// ReadCF casts useChTypeCode entries to ioType to choose how each value is read and shown.
        /// </summary>
        byte[] useChTypeCode = new byte[8];      //Configuration setting
        byte[] StopOnOvf = new byte[8];           //Configuration setting
        byte[] XORBit = new byte[8];             //Configuration setting
        byte[] LPFBit = new byte[8];             //Configuration setting
        byte[] HiFreqBit = new byte[8];          //Configuration setting
        byte[] CntEnBit = new byte[8];           //Configuration setting
        byte[] BatteryBackup = new byte[8];      //Configuration setting

        byte[] useChannelTypeCode = new byte[256];             //Use Channel TypeCode
        byte[] supportChannelTypeCode = new byte[256];         //Support Channel TypeCode

        /// <summary>
        /// Passed to the ConfigCtrl constructor as capability flags; ConfigID sets supportDelay to
        /// true again just before that call.
        /// </summary>
        bool supportParity = true;           //if support Parity
        bool supportDelay = true;            //if Support Delay
        bool supportModbusEngineer = true;   //if support engineerValue only use MSG_DIO_GetEngUnit
        bool supportModuleTypeCode = false;  //if support Module typeCode. 

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// OfflineFlag is stored before ConfigID runs, because ConfigID hands it to ConfigCtrl.
        /// InitializeComponent must come before ConfigID, which uses tab84, btnSetting and the
        /// channel controls.
        /// </summary>
        public ModuleSettingsForm(CIO io, bool ifOffline)
        {
            Assembly objAssem = Assembly.GetExecutingAssembly();
            AssemblyName objAssemName = objAssem.GetName();
            assemName = objAssemName.Name;
            assemVer = objAssemName.Version.ToString();

            gIO = io;
            activated = false;
            frmActivated = false;
            InitializeComponent();
            // These are static EventCenter events, so the subscriptions outlive the form until
            // frm84_Closing removes them. Removing with new delegates works because delegates with
            // the same target and method compare equal.
            EventCenter.doConfigEvent += new EventCenter.ConfigEventHandler(this.OnConfigEvent);
            EventCenter.ExceptionEvent += new EventCenter.ExceptionHandler(this.OnExceptionMessage);
            EventCenter.ProtocolChangedEvent += new EventCenter.ProtocolChangedHandler(this.OnProtocolChanged);
            try
            {
                OfflineFlag = ifOffline;
                ConfigID();
                // The iniComment control is added only for a remote module or a module located in
                // a slot, and never for an ru87K module.
                if ((gIO.isRemote || gIO.slotLocate >= 0) && !gIO.module.ru87K)
                {
                    if (gIO.isRemote)
                    {
                        // Remote case: btnSetting moves from the configuration tab onto the form,
                        // to the right of Exit, with a new caption, and iniCtrl sits to its right,
                        // 10 pixels taller than the button.
                        this.tbConfiguration.Controls.Remove(this.btnSetting);
                        this.Controls.Add(this.btnSetting);
                        this.btnSetting.Location = new Point(this.btnExit.Left + this.btnExit.Width + 10, this.btnExit.Top);
                        this.btnSetting.Text = "Write Configurations to I/O Module";
                        iniCtrl = new iniComment(gIO);
                        this.Controls.Add(iniCtrl);
                        iniCtrl.Location = new Point(this.btnSetting.Left + this.btnSetting.Width + 10, this.btnSetting.Top);
                        iniCtrl.Height = this.btnSetting.Height + 10;
                    }
                    else
                    {
                        // Slot case: iniCtrl goes on the configuration tab 20 pixels below
                        // btnSetting, and the button is widened to match it.
                        iniCtrl = new iniComment(gIO);
                        this.tbConfiguration.Controls.Add(iniCtrl);
                        iniCtrl.Location = new Point(this.btnSetting.Left, this.btnSetting.Top + this.btnSetting.Height + 20);
                        iniCtrl.Height = this.btnSetting.Height + 10;
                        this.btnSetting.Width = iniCtrl.Width;
                    }
                }
            }
            catch (Exception err)
            {
                // Failures are reported through EventCenter.Raise rather than thrown, so the form
                // is still constructed with whatever setup finished.
                EventCenter.Raise(err.Message, "Init UI failed ");
            }
        }
        private void OnProtocolChanged(int protocol)
        {
        }
        #region Config ID
        /// <summary>
        /// Builds the embedded ConfigCtrl, drops the event tab outside debug mode, and makes the
        /// settings read-only when the module auto-configures online. Any exception is reported,
        /// not thrown.
        /// </summary>
        private void ConfigID()
        {
            try
            {
                String ID = gIO.module.ID;
                Int32 firmware = Firmware;

                supportDelay = true;  //Enable Delay

                // ConfigCtrl receives the offline flag and the capability flags, goes on the first
                // tab page, then GetConfig fills useTT and useFF by reference.
                ioConfig = new ConfigCtrl(gIO, OfflineFlag, supportParity, supportDelay, supportModbusEngineer, supportModuleTypeCode);
                tab84.TabPages[0].Controls.Add(ioConfig);
                ioConfig.GetConfig(ref useTT, ref useFF);

                if (gIO.ifDebug == 0)
                {
                    // Counts pages until the one named tbEvent. If no page has that name,
                    // removeTab equals the page count and RemoveAt throws
                    // ArgumentOutOfRangeException, which is caught and reported below.
                    Int32 removeTab = 0;
                    foreach (TabPage itm in tab84.TabPages)
                    {
                        if (itm.Name == "tbEvent")
                            break;
                        removeTab++;
                    }
                    tab84.TabPages.RemoveAt(removeTab);
                }
                // With auto-configuration on an online connection, the data format combo, the
                // write and timeout buttons and every per-channel enable, preset/max, frequency
                // mode, stop-on-overflow, battery backup, XOR and LPF control are disabled. The
                // channel text boxes and the log option stay as they are.
                if (gIO.module.autoConfig && (!gIO.isOffline))
                {
                    cboDataFormat.Enabled = false;
                    btnSetting.Enabled = false;
                    btnFreqTimeout.Enabled = false;

                    ckCh0.Enabled = false;
                    ckCh1.Enabled = false;
                    ckCh2.Enabled = false;
                    ckCh3.Enabled = false;
                    ckCh4.Enabled = false;
                    ckCh5.Enabled = false;
                    ckCh6.Enabled = false;
                    ckCh7.Enabled = false;

                    btnPresetMax0.Enabled = false;
                    btnPresetMax1.Enabled = false;
                    btnPresetMax2.Enabled = false;
                    btnPresetMax3.Enabled = false;
                    btnPresetMax4.Enabled = false;
                    btnPresetMax5.Enabled = false;
                    btnPresetMax6.Enabled = false;
                    btnPresetMax7.Enabled = false;

                    cboFreqMode0.Enabled = false;
                    cboFreqMode1.Enabled = false;
                    cboFreqMode2.Enabled = false;
                    cboFreqMode3.Enabled = false;
                    cboFreqMode4.Enabled = false;
                    cboFreqMode5.Enabled = false;
                    cboFreqMode6.Enabled = false;
                    cboFreqMode7.Enabled = false;

                    ckStopOnOV0.Enabled = false;
                    ckStopOnOV1.Enabled = false;
                    ckStopOnOV2.Enabled = false;
                    ckStopOnOV3.Enabled = false;
                    ckStopOnOV4.Enabled = false;
                    ckStopOnOV5.Enabled = false;
                    ckStopOnOV6.Enabled = false;
                    ckStopOnOV7.Enabled = false;

                    ckEnBBackup0.Enabled = false;
                    ckEnBBackup1.Enabled = false;
                    ckEnBBackup2.Enabled = false;
                    ckEnBBackup3.Enabled = false;
                    ckEnBBackup4.Enabled = false;
                    ckEnBBackup5.Enabled = false;
                    ckEnBBackup6.Enabled = false;
                    ckEnBBackup7.Enabled = false;

                    ckXOR0.Enabled = false;
                    ckXOR1.Enabled = false;
                    ckXOR2.Enabled = false;
                    ckXOR3.Enabled = false;
                    ckXOR4.Enabled = false;
                    ckXOR5.Enabled = false;
                    ckXOR6.Enabled = false;
                    ckXOR7.Enabled = false;

                    ckLPF0.Enabled = false;
                    ckLPF1.Enabled = false;
                    ckLPF2.Enabled = false;
                    ckLPF3.Enabled = false;
                    ckLPF4.Enabled = false;
                    ckLPF5.Enabled = false;
                    ckLPF6.Enabled = false;
                    ckLPF7.Enabled = false;

                    btnLPF0.Enabled = false;
                    btnLPF1.Enabled = false;
                    btnLPF2.Enabled = false;
                    btnLPF3.Enabled = false;
                    btnLPF4.Enabled = false;
                    btnLPF5.Enabled = false;
                    btnLPF6.Enabled = false;
                    btnLPF7.Enabled = false;        
                }                
            }
            catch (Exception err)
            {
                EventCenter.Raise(err.Message, "ConfigID failed ");
            }
        }
        #endregion

        #region Event/Trap message           
        /// <summary>
        /// Shows a box only after the form has been activated. exceptionSource is passed as the box
        /// text and msg as its caption.
        /// </summary>
        private void OnExceptionMessage(String exceptionSource, String msg)
        {
            if (activated)
            {
                MessageBox.Show(exceptionSource, msg);
            }
        }
        /// <summary>
        /// Routes config events by grade, and only once the form has been activated. Grades 0 and 4
        /// both update the status bar, but only grade 0 is logged, and only when the log option is
        /// checked. Grades 1, 3 and 5 always log and show a box. Grade 2 clears runFlag and closes
        /// the form. Other grades only pump messages.
        /// </summary>
        private void OnConfigEvent(Int32 grade, String title, String message)
        {
            if (frmActivated)
            {
                switch (grade)
                {
                    case 0:  //Debug message
                    case 4:  //Querying status
                        if (ckLogOption.Checked)
                        {
                            if (grade == 0) lstEvent.Items.Add(title + "==>" + message);
                        }
                        statusBar.Text = title + "==>" + message;
                        break;
                    case 1:  //show message box
                        MessageBox.Show(message, title);
                        lstEvent.Items.Add(title + "==>" + message);
                        break;
                    case 2:  //Offline mode
                        if (ckLogOption.Checked) lstEvent.Items.Add(title + "==>" + message);
                        MessageBox.Show(Var.communicationConfigInfo, message);
                        runFlag = false;
                        this.Close();
                        break;
                    case 3:
                        lstEvent.Items.Add(title + "==>" + message);
                        MessageBox.Show(Var.communicationConfigError, message);
                        break;
                    case 5:  //possible init Config Information
                        MessageBox.Show(Var.possibleInitConfigInfo, title);
                        lstEvent.Items.Add(title + "==>" + message);
                        break;
                }

                // Pumps pending messages so the status bar and list repaint even while RunMonitor
                // or a protocol call is holding the UI thread.
                Application.DoEvents();
            }
        }
        #endregion
   
        /// <summary>
        /// The iniComment version line is added only for remote modules; in the slot case iniCtrl
        /// exists but is not listed.
        /// </summary>
        private void LoadVer()
        {
            lstAbout.Items.Add(assemName + ".dll Version :" + assemVer);
            lstAbout.Items.Add(IOModule.assemName + ".dll Version :" + IOModule.assemVer);
            lstAbout.Items.Add(Utility.assemName + ".dll Version :" + Utility.assemVer);
            lstAbout.Items.Add(Protocol.assemName + ".dll Version :" + Protocol.assemVer);
            lstAbout.Items.Add(ioConfig.assemName + ".dll Version :" + ioConfig.assemVer);
            if (gIO.isRemote && iniCtrl != null)
                lstAbout.Items.Add(iniCtrl.assemName + ".dll Version :" + iniCtrl.assemVer);
        }

        /// <summary>
        /// Clearing runFlag lets RunMonitor's loop end at its next check; the Activated handler
        /// running it then returns.
        /// </summary>
        private void btnExit_Click(object sender, EventArgs e)
        {
            runFlag = false;
            activated = false;
            this.Close();
        }

        /// <summary>
        /// Returns the DIOProtocol status, or 0 with cnt unchanged when offline. The CmdDebug label
        /// carries the channel, so channel 3 is logged as "ReadDICnt_3".
        /// </summary>
        private Int16 ReadCnt(ref UInt32 cnt, Int16 chIndex)
        {
            short iRtn = 0;
            CmdDebug cmd = new CmdDebug("ReadDICnt_" + chIndex);
            if ((!OfflineFlag))
            {
                iRtn = DIOProtocol.ReadDICnt(gIO, ref cmd, chIndex, ref cnt);
            }
            return iRtn;
        }

        /// <summary>
        /// Same shape as ReadCnt: returns the protocol status, or 0 without touching the module
        /// when offline.
        /// </summary>
        private Int16 ClearDICnt(Int16 chIndex)
        {
            short iRtn = 0;
            CmdDebug cmd = new CmdDebug("ClearDICnt_" + chIndex);
            if ((!OfflineFlag))
            {
                iRtn = DIOProtocol.ClearDICnt(gIO, ref cmd, chIndex);
            }
            return iRtn;
        }

        /*** Default property ***/
        public Int32 Firmware
        {
            // Converts the module's firmware value with Utility.ToFirmware; the title and the
            // protocol log file name show it as four hex digits.
            get
            {
                return Utility.ToFirmware(gIO.module.Firmware);
            }
        }
        public String ID
        {
            get
            {
                return gIO.module.ID;
            }
        }
        public Int16 DOCh
        {
            get
            {
                return gIO.module.doCh;
            }
        }
        public Int16 DICh
        {
            get
            {
                return gIO.module.diCh;
            }
        }
        public Int16 AICh
        {
            get
            {
                return gIO.module.aiCh;
            }
        }
        /// <summary>
        /// Taken from the module's cfCh count; it bounds the channel loops in frm84_Load and
        /// ReadCF.
        /// </summary>
        public Int16 ChannelCount
        {
            get
            {
                return gIO.module.cfCh;
            }
        }

        public Int16 CommunicationInterface
        {
            get
            {
                return gIO.useInterface;
            }
        }

        public Int16 Comport
        {
            get
            {
                return gIO.usePort;
            }
        }

        /// <summary>
        /// Runs on the UI thread from frm84_Activated and does not return until runFlag is false.
        /// Each pass reads DI, then counters, sleeping about 10 ms in total plus the I/O time.
        /// DoEvents is what lets Exit, Close and config events run, and they clear runFlag.
        /// </summary>
        private void RunMonitor()
        {
            while ((runFlag))
            {
                Thread.Sleep(2);
                // DI
                ReadDI();
                Thread.Sleep(5);

                // Counter
                ReadCF();
                Thread.Sleep(3);
                Application.DoEvents();
            }
        }
     
        /// <summary>
        /// Reads each channel's value into its text box, then the overflow flags into the matching
        /// labels. For a counter channel with useDataFormat 0, FloatFreq_CF fills f and f is shown.
        /// Otherwise GetCounter_Freq_CF fills value, which is shown unsigned for counter32 and
        /// counter types (a raw -1 shows as 4294967295) and signed for any other type.
        /// </summary>
        private Int16 ReadCF()
        {
            TextBox[] txtVal = { txtVal0, txtVal1, txtVal2, txtVal3, txtVal4, txtVal5, txtVal6, txtVal7 };
            Label[] lbOVF = { lbOVF0, lbOVF1, lbOVF2, lbOVF3, lbOVF4, lbOVF5, lbOVF6, lbOVF7 };

            Single f = 0;
            Int32 value = 0;
            Int16 overflow = 0;
            Int16 rtn = 0;
            CmdDebug cmd = new CmdDebug("ReadCounter");
            if (!OfflineFlag)
            {
                for (Int16 i = 0; i < ChannelCount; i++)
                {
                    if ((useChTypeCode[i] == (Int16)ioType.counter) && (useDataFormat == 0))
                        rtn = CFProtocol.FloatFreq_CF(gIO, ref cmd, i, ref f);
                    else
                        rtn = CFProtocol.GetCounter_Freq_CF(gIO, ref cmd, i, CounterType.CnT32_FUB, ref value);
                    switch ((ioType)useChTypeCode[i])
                    {
                        case ioType.counter32:
                            txtVal[i].Text = ((UInt32)value).ToString();
                            break;
                        case ioType.counter:
                            if (useDataFormat == 0)
                                txtVal[i].Text = f.ToString();
                            else
                                txtVal[i].Text = ((UInt32)value).ToString();
                            break;
                        default:
                            txtVal[i].Text = value.ToString();
                            break;
                    }
                }
                // Channel -1 reads the overflow word for all channels in one call.
                // Protocol.toBinary expands it into the 8-entry OV array indexed by channel, and a
                // nonzero entry turns that channel's label red.
                rtn = CFProtocol.Get_CF_Overflow(gIO, ref cmd, -1, CounterType.CnT32_FUB, ref overflow);
                Byte[] OV = new byte[8];
                Protocol.toBinary((UInt32)overflow, 8, OV);
                for (Int16 i = 0; i < ChannelCount; i++)
                {
                    if (OV[i] > 0)
                    {
                        lbOVF[i].BackColor = Color.Red;
                    }
                    else
                    {
                        lbOVF[i].BackColor = Color.White;
                    }
                    lbOVF[i].Text = OV[i].ToString();
                }
            }
            // Only the status of the overflow read is returned; the per-channel read statuses are
            // overwritten in the loop.
            return rtn;
        }

        private void btnClear_Click(object sender, EventArgs e)
        {
            lstEvent.Items.Clear();
        }

        /// <summary>
        /// Writes each event line through Document.TLog under the module ID, in list order. The
        /// list is not cleared afterwards, so saving twice writes the lines twice.
        /// </summary>
        private void btnSaveEvent_Click(object sender, EventArgs e)
        {
            try
            {
                for (Int32 i = 0; i < lstEvent.Items.Count; i++)
                {
                    Document.TLog(ID, lstEvent.Items[i].ToString());
                }
            }
            catch (Exception err)
            {
                EventCenter.Raise(err.Message, "Exception at SaveEventMessage");
            }
        }

        /*** Config ***/
        private void frm84_Load(object sender, EventArgs e)
        {
            try
            {
                // Keeps cboDataFormat_SelectedIndexChanged from writing FF bits while the form is
                // being populated; frm84_Activated sets it to true later.
                activated = false;
                LoadVer();
                LoadConfig(gIO);
                // Channel configuration is read per channel from 0 to ChannelCount - 1, before the
                // group reads that follow.
                for (Int32 i = 0; i < ChannelCount; i++) GetChannelConfig((Int16)i);
                GetCntEnableStatus();
                GetXOR();
                GetFreqTimeout();
                GetHiFreqMode();
                GetStopOnOverflow();
                GetFilterEnStatus();
                GetBatteryBackup();
                Thread.Sleep(100);
            }
            catch (Exception err)
            {
                EventCenter.Raise(err.Message, "Exception at FormLoad");
            }
            // Remote modules show the firmware with an offline tag, local offline modules show
            // only the ID and the tag, and online modules show ID and firmware. For example,
            // firmware 0x0105 appears as "Firmware[0105]".
            if (gIO.isRemote)
                this.Text = ID + " Firmware[" + string.Format("{0:X4}", Firmware) + "] [Offline Configuration]";
            else
            {
                if (gIO.isOffline && !gIO.isRemote)
                    this.Text = ID + " [Offline Configuration]";
                else
                    this.Text = ID + " Firmware[" + string.Format("{0:X4}", Firmware) + "]";
            }
            tab84.SelectedIndex = 0;
            // Announces the activated form to EventCenter with its window handle; this is the last
            // step of loading.
            EventCenter.ActivatedEvent(ID, this.Handle);
        }

        /// <summary>
        /// Clearing the flags makes a running RunMonitor loop exit and stops config and exception
        /// events from reaching this form. When protocol logging is on, the service command log is
        /// saved and the Modbus support list is refreshed before unsubscribing.
        /// </summary>
        private void frm84_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            runFlag = false;
            activated = false;
            frmActivated = false;
            if (Utility.LogProtocol)
            {
                // The log file is named from the ID and four-digit hex firmware, so module "M1" at
                // firmware 0x1A2 writes "M1_01A2.csv" under Document.logPath.
                gIO.SaveServiceCmd(Document.logPath, ID + "_" + Firmware.ToString("X4") + ".csv", ID);
                ModTable.UpdateModbusRegisterSupportModuleList();
            }
            
            EventCenter.doConfigEvent -= new EventCenter.ConfigEventHandler(this.OnConfigEvent);
            EventCenter.ExceptionEvent -= new EventCenter.ExceptionHandler(this.OnExceptionMessage);
            EventCenter.ProtocolChangedEvent -= new EventCenter.ProtocolChangedHandler(this.OnProtocolChanged);
        }

        /// <summary>
        /// Only the first activation starts monitoring, because frmActivated then stays true. This
        /// handler blocks inside RunMonitor for as long as the loop runs.
        /// </summary>
        private void frm84_Activated(object sender, EventArgs e)
        {
            if (!frmActivated)
            {
                frmActivated = true;
                runFlag = true;
                activated = true;
                try
                {
                    RunMonitor();
                }
                catch (System.Exception err)
                {
                    // An exception escaping the loop stops monitoring for good, since frmActivated
                    // stays true and later activations will not restart it.
                    runFlag = false;
                    EventCenter.Raise(err.Message, "Exception at RunMonitor");
                }
            }
        }

        /// <summary>
        /// Maps the selected format to FF bits 0 and 1 through ioConfig: index 0 gives 0,0, index 1
        /// gives 0,1, index 2 gives 1,1. Any other index, such as -1 for no selection, changes
        /// nothing, and before activation the handler ignores changes.
        /// </summary>
        private void cboDataFormat_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (frmActivated && activated)
            {
                switch (cboDataFormat.SelectedIndex)
                {
                    case 0: //"DataRef_Unsigned Long"
                        ioConfig.SetFFBit(0, 0); ioConfig.SetFFBit(1, 0);
                        break;
                    case 1: //"Frequency Value"
                        ioConfig.SetFFBit(0, 0); ioConfig.SetFFBit(1, 1);
                        break;
                    case 2: //"Period Value"
                        ioConfig.SetFFBit(0, 1); ioConfig.SetFFBit(1, 1);
                        break;
                }
            }
        }

    }
}
