using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LANNOTRA;
using Utility;
using Xunit;
using static UI_84.Tests.Dialog;

namespace UI_84.Tests
{
    // One test a job of the plug-in, through the dialog as Module84WPlugin.Execute opens it.
    public class JobTests
    {
        readonly I87084W device = new I87084W();
        readonly CIO io;

        public JobTests()
        {
            io = NewIO(device);
        }

        [Fact]
        public void Open_LoadsEveryChannelAndSetting_TitleShowsFirmware()
        {
            // Channels 2 and 3 form a CH_TM_PERIOD (0x56) pair, shown as entry 4 of channel 3's
            // mode combo; channel 5 in CH_M_PERIOD shows as entry 1.
            device.ChTypeCode[2] = device.ChTypeCode[3] = Protocol.CH_TM_PERIOD;
            device.ChTypeCode[5] = Protocol.CH_M_PERIOD;
            device.Preset[0] = 5;
            device.Max[0] = 900;
            device.FreqTimeout = 7;
            device.XOR = 0x10;
            // 0x7F clears only bit 7, so only ckCh7 must come up unchecked; XOR 0x10 is bit 4, so
            // ckXOR4 must come up checked.
            device.CounterEnable = 0x7F;
            Run(io, false, f =>
            {
                // The title is the module ID followed by its firmware in brackets.
                Assert.Equal("I-87084W Firmware[A106]", f.Text);
                Assert.Equal(6, Get<TabControl>(f, "tab84").TabCount);
                Assert.Equal(4, Get<ComboBox>(f, "cboChMode3").SelectedIndex);
                Assert.Equal(1, Get<ComboBox>(f, "cboChMode5").SelectedIndex);
                Assert.Equal("5", Text(f, "txtPreset0"));
                Assert.Equal("900", Text(f, "txtMax0"));
                Assert.Equal("7", Text(f, "txtFreqTimeout"));
                Assert.True(Get<CheckBox>(f, "ckXOR4").Checked);
                Assert.False(Get<CheckBox>(f, "ckCh7").Checked);
            });
        }

        [Fact]
        public void LiveValues_CounterRisesAndFrequencyShowsItsRate()
        {
            // At 1000 Hz the counter gains about 250 counts between two ticks 250 ms apart, so the
            // second reading is strictly above the first.
            device.PulseRate[0] = 1000;
            device.ChTypeCode[1] = Protocol.CH_M_PERIOD;
            // Channel 1 as a frequency channel shows the float rate, so 250.5 keeps its fraction
            // under the default data format; compare the FrequencyFormat test.
            device.PulseRate[1] = 250.5;
            UInt32 first = 0;
            Run(io, false,
                f => first = UInt32.Parse(Text(f, "txtVal0")),
                f =>
                {
                    Assert.True(UInt32.Parse(Text(f, "txtVal0")) > first);
                    Assert.Equal("250.5", Text(f, "txtVal1"));
                });
        }

        [Fact]
        public void ChannelMode_PairModesSetBothChannels_AndDisableWhatDoesNotApply()
        {
            // Set before opening so the last step can show these values coming back when channel 3
            // returns from frequency mode.
            device.Preset[3] = 33;
            device.FilterTime[3] = 20;
            Run(io, false,
                f => Get<ComboBox>(f, "cboChMode3").SelectedIndex = 3,
                f =>
                {
                    // Entry 3 on channel 3 writes CH_T_PERIOD (0x55) to both channels of the pair,
                    // and channel 2's combo follows.
                    Assert.Equal(Protocol.CH_T_PERIOD, device.ChTypeCode[2]);
                    Assert.Equal(Protocol.CH_T_PERIOD, device.ChTypeCode[3]);
                    Assert.Equal(3, Get<ComboBox>(f, "cboChMode2").SelectedIndex);
                    Assert.False(Get<TextBox>(f, "txtMax2").Enabled);
                    Assert.False(Get<CheckBox>(f, "ckStopOnOV2").Enabled);
                    // Choosing a single-channel mode on channel 2 of the pair also rewrites
                    // channel 3, which the next step checks.
                    Get<ComboBox>(f, "cboChMode2").SelectedIndex = 1;
                },
                f =>
                {
                    Assert.Equal(Protocol.CH_M_PERIOD, device.ChTypeCode[3]);
                    // A frequency channel has no clear button or preset, but it does get the
                    // frequency mode combo.
                    Assert.False(Get<Button>(f, "btnClr2").Enabled);
                    Assert.False(Get<TextBox>(f, "txtPreset3").Enabled);
                    Assert.True(Get<ComboBox>(f, "cboFreqMode3").Enabled);
                    Get<ComboBox>(f, "cboChMode3").SelectedIndex = 2;
                },
                f =>
                {
                    Assert.Equal("33", Text(f, "txtPreset3"));
                    Assert.Equal("20", Text(f, "txtLPF3"));
                });
        }

        [Fact]
        public void CounterEnable_PerChannel()
        {
            Run(io, false, f =>
            {
                // The enable mask starts at 0xFF; clicking channel 5 clears bit 5: 0xFF & ~0x20 =
                // 0xDF.
                Click(f, "ckCh5");
                Assert.Equal(0xDF, device.CounterEnable);
                Assert.False(Get<CheckBox>(f, "ckCh5").Checked);
            });
        }

        [Fact]
        public void Clear_LoadsThePresetIntoTheCounter()
        {
            // With no pulses the counter stays at the preset after the clear, so the next monitor
            // read shows exactly 12, not 999.
            device.PulseRate[4] = 0;
            device.Preset[4] = 12;
            device.Counter[4] = 999;
            Run(io, false,
                f => Click(f, "btnClr4"),
                f => Assert.Equal("12", Text(f, "txtVal4")));
        }

        [Fact]
        public void FrequencyMode_HighSpeedPerChannel()
        {
            device.ChTypeCode[6] = Protocol.CH_M_PERIOD;
            Run(io, false, f =>
            {
                // Setting SelectedIndex raises the combo's change event, so the write reaches the
                // device before the assert; entry 1 sets bit 6 of the high-speed mask, giving
                // 0x40.
                Get<ComboBox>(f, "cboFreqMode6").SelectedIndex = 1;
                Assert.Equal(0x40, device.HighSpeed);
                Assert.Equal(1, Get<ComboBox>(f, "cboFreqMode6").SelectedIndex);
            });
        }

        [Fact]
        public void FrequencyTimeout_AboveMaximumIsSentAs255()
        {
            Run(io, false, f =>
            {
                // 70000 is sent as 255, and the box is rewritten with the value sent.
                Get<TextBox>(f, "txtFreqTimeout").Text = "70000";
                Click(f, "btnFreqTimeout");
                Assert.Equal(255, device.FreqTimeout);
                Assert.Equal("255", Text(f, "txtFreqTimeout"));

                // A negative value is sent as 0.
                Get<TextBox>(f, "txtFreqTimeout").Text = "-5";
                Click(f, "btnFreqTimeout");
                Assert.Equal(0, device.FreqTimeout);

                // Text that is not a number leaves the box showing 0.
                Get<TextBox>(f, "txtFreqTimeout").Text = "abc";
                Click(f, "btnFreqTimeout");
                Assert.Equal("0", Text(f, "txtFreqTimeout"));
            });
        }

        [Fact]
        public void PresetAndMax_PerChannel_PairModeSendsThePresetOnly()
        {
            // Channels 6 and 7 form a CH_T_COUNTER pair: only the preset is sent for channel 7, so
            // Max[7] keeps UInt32.MaxValue and its box reads "none".
            device.ChTypeCode[6] = device.ChTypeCode[7] = Protocol.CH_T_COUNTER;
            Run(io, false, f =>
            {
                Get<TextBox>(f, "txtPreset1").Text = "100";
                Get<TextBox>(f, "txtMax1").Text = "5000";
                Click(f, "btnPresetMax1");
                Assert.Equal(100u, device.Preset[1]);
                Assert.Equal(5000u, device.Max[1]);
                Assert.Equal("5000", Text(f, "txtMax1"));

                Get<TextBox>(f, "txtPreset7").Text = "42";
                Click(f, "btnPresetMax7");
                Assert.Equal(42u, device.Preset[7]);
                Assert.Equal(UInt32.MaxValue, device.Max[7]);
                Assert.Equal("42", Text(f, "txtPreset7"));
                Assert.Equal("none", Text(f, "txtMax7"));

                // An empty preset sends nothing: Max stays 5000 even though the max box holds 9,
                // and the preset box is refilled with the module's 100.
                Get<TextBox>(f, "txtPreset1").Text = "";
                Get<TextBox>(f, "txtMax1").Text = "9";
                Click(f, "btnPresetMax1");
                Assert.Equal(5000u, device.Max[1]);
                Assert.Equal("100", Text(f, "txtPreset1"));
            });
        }

        [Fact]
        public void StopOnOverflow_PerChannel()
        {
            Run(io, false, f =>
            {
                // Channel 1 is bit 1 of the stop-on-overflow mask, so the device must read 0x02.
                Click(f, "ckStopOnOV1");
                Assert.Equal(0x02, device.StopOnOverflow);
                Assert.True(Get<CheckBox>(f, "ckStopOnOV1").Checked);
            });
        }

        [Fact]
        public void BatteryBackup_PerChannel()
        {
            Run(io, false, f =>
            {
                // Channel 6 is bit 6 of the battery backup mask, so the device must read 0x40.
                Click(f, "ckEnBBackup6");
                Assert.Equal(0x40, device.BatteryBackup);
                Assert.True(Get<CheckBox>(f, "ckEnBBackup6").Checked);
            });
        }

        [Fact]
        public void XOR_PerChannel_InvertsTheDIStates()
        {
            device.DILevel[2] = 1;
            Run(io, false,
                f => Click(f, "ckXOR3"),
                f =>
                {
                    Assert.Equal(0x08, device.XOR);
                    Assert.True(Get<CheckBox>(f, "ckXOR3").Checked);
                    Assert.Equal("1", Text(f, "lbDI2"));
                    Assert.Equal("1", Text(f, "lbDI3"));
                    Assert.Equal("0", Text(f, "lbDI4"));
                    Assert.Equal("1", Text(f, "lbDILPF3"));
                });
        }

        [Fact]
        public void LowPassFilter_OnOffPerChannel()
        {
            Run(io, false, f =>
            {
                // Channel 2 is bit 2 of the filter mask, so the device must read 0x04.
                Click(f, "ckLPF2");
                Assert.Equal(0x04, device.LowPassFilter);
                Assert.True(Get<CheckBox>(f, "ckLPF2").Checked);
            });
        }

        [Fact]
        public void LowPassFilterTime_AboveMaximumIsSentAs65535()
        {
            // Starts at a nonzero time so that writing 0 for -3 is seen as a change.
            device.FilterTime[2] = 9;
            Run(io, false, f =>
            {
                // 70000 is sent as 65535, the largest filter time the dialog sends.
                Get<TextBox>(f, "txtLPF1").Text = "70000";
                Click(f, "btnLPF1");
                Assert.Equal(65535, device.FilterTime[1]);
                Assert.Equal("65535", Text(f, "txtLPF1"));

                Get<TextBox>(f, "txtLPF2").Text = "-3";
                Click(f, "btnLPF2");
                Assert.Equal(0, device.FilterTime[2]);

                // An empty box sends nothing and is refilled with the 65535 the module holds.
                Get<TextBox>(f, "txtLPF1").Text = "";
                Click(f, "btnLPF1");
                Assert.Equal("65535", Text(f, "txtLPF1"));
            });
        }

        [Fact]
        public void FrequencyFormat_SetModuleConfigurations_WritesHexAndShowsWholeHz()
        {
            device.ChTypeCode[1] = Protocol.CH_M_PERIOD;
            device.PulseRate[1] = 250.5;
            Run(io, false,
                f => Get<ComboBox>(f, "cboDataFormat").SelectedIndex = 1,
                f => Click(f, "btnSetting"),
                f =>
                {
                    // Entry 1 of the data format combo sets FF bit 1, giving 2. The write goes
                    // through ConfigCtrl to both the CIO and the device, and the frequency now
                    // comes from the integer counter read, so 250.5 shows as 250.
                    Assert.Equal(2, device.DataFormat);
                    Assert.Equal(2, io.FF);
                    Assert.Equal("250", Text(f, "txtVal1"));
                });
        }

        [Fact]
        public void Overflow_StopsAtMaxOrGoesOnFromPreset_RedUntilCleared()
        {
            // Both channels have preset 10, max 100 and 1000 Hz; only channel 0 stops on overflow.
            device.Preset[0] = device.Preset[1] = 10;
            device.Max[0] = device.Max[1] = 100;
            device.PulseRate[0] = device.PulseRate[1] = 1000;
            device.StopOnOverflow = 0x01;
            Run(io, false,
                f =>
                {
                    // Channel 0 is held at its max. Channel 1 wraps to preset + (count - max - 1)
                    // % (max - preset + 1): after 250 counts that is 10 + 149 % 91 = 68, always
                    // within 10 to 100.
                    Assert.Equal("100", Text(f, "txtVal0"));
                    Assert.InRange(UInt32.Parse(Text(f, "txtVal1")), 10u, 100u);
                    Assert.Equal("1", Text(f, "lbOVF1"));
                    Assert.Equal(Color.Red, Get<Label>(f, "lbOVF0").BackColor);
                    // The pulses stop first, so after the clear channel 0 stays at its preset and
                    // does not overflow again.
                    device.PulseRate[0] = 0;
                    Click(f, "btnClr0");
                },
                f =>
                {
                    // The clear also resets the overflow bit, so the flag reads 0 and turns white
                    // again.
                    Assert.Equal("10", Text(f, "txtVal0"));
                    Assert.Equal("0", Text(f, "lbOVF0"));
                    Assert.Equal(Color.White, Get<Label>(f, "lbOVF0").BackColor);
                });
        }

        [Fact]
        public void Remote_WriteConfigurationsToIOModule_GoesThroughIniComment()
        {
            // Remote alone is enough to add the offline tag to the title and to route the setting
            // button through iniComment.ToRemote.
            io.isRemote = true;
            Run(io, false,
                f => Get<ComboBox>(f, "cboDataFormat").SelectedIndex = 1,
                f =>
                {
                    Assert.Equal("I-87084W Firmware[A106] [Offline Configuration]", f.Text);
                    Assert.Equal("Write Configurations to I/O Module", Text(f, "btnSetting"));
                    Click(f, "btnSetting");
                    Assert.Equal(2, device.DataFormat);
                });
        }

        [Fact]
        public void EventLog_LogsEveryCommand_SavesAndClears_OnlyWithHostDebug()
        {
            // A fresh folder, so the saved file holds only this test's lines and can equal the
            // list.
            Document.logPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            String[] shown = null;
            Run(io, false,
                f => Click(f, "ckLogOption"),
                f =>
                {
                    ListBox log = Get<ListBox>(f, "lstEvent");
                    // After ckLogOption is clicked, each monitor command shows in the list as
                    // name==>question.
                    Assert.Contains(log.Items.Cast<object>(), i => i.ToString().StartsWith("ReadCounter==>ReadCounter "));
                    Click(f, "btnSaveEvent");
                    shown = log.Items.Cast<object>().Select(i => i.ToString()).ToArray();
                    Click(f, "btnClear");
                    Assert.Empty(log.Items);
                });
            // The save writes the list under the module ID, one line per entry, the same lines the
            // list showed before it was cleared.
            Assert.Equal(shown, File.ReadAllLines(Path.Combine(Document.logPath, "I-87084W.txt")));

            // Reopened without host debug, the dialog has no event log page.
            io.ifDebug = 0;
            Run(io, false, f => Assert.Empty(f.Controls.Find("tbEvent", true)));
        }

        [Fact]
        public void About_ListsThePlugInAndEveryHostLibraryWithItsVersion()
        {
            io.isRemote = true;
            Run(io, false, f =>
            {
                String[] lines = Get<ListBox>(f, "lstAbout").Items.Cast<object>().Select(i => i.ToString()).ToArray();
                // With a comment control, the About list names six assemblies, the plug-in first,
                // each as name.dll Version :a.b.c.d.
                Assert.Equal(6, lines.Length);
                Assert.StartsWith("UI_84.dll Version :", lines[0]);
                Assert.All(lines, l => Assert.Matches(@"^\w+\.dll Version :\d+\.\d+\.\d+\.\d+$", l));
            });

            // a remote 87K unit has no comment control: its five lines, and Load goes on to the channels
            io.module.ru87K = true;
            // The frequency channel proves that Load still reached the channels after writing the
            // shorter About list.
            device.ChTypeCode[5] = Protocol.CH_M_PERIOD;
            Run(io, false, f =>
            {
                Assert.Equal(5, Get<ListBox>(f, "lstAbout").Items.Count);
                Assert.Equal(1, Get<ComboBox>(f, "cboChMode5").SelectedIndex);
            });
        }

        [Fact]
        public void Exit_StopsTheMonitor_AndSavesTheServedCommandsWithProtocolLogging()
        {
            Document.logPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            // With protocol logging on, CIO.Serve keeps each command, and Exit saves them as
            // ID_Firmware.csv. The finally resets the static flag so no other test inherits it.
            LANNOTRA.Utility.LogProtocol = true;
            try
            {
                Run(io, false, f => Click(f, "btnExit"));
            }
            finally
            {
                LANNOTRA.Utility.LogProtocol = false;
            }
            String[] rows = File.ReadAllLines(Path.Combine(Document.logPath, "I-87084W_A106.csv"));
            // Each row is ID, command name, question and answer; 50 is ChTypeCode 0x50 written as
            // X2.
            Assert.Contains("I-87084W,GetChCounterMode,GetChTypeCode 7,50", rows);
            Assert.Contains(rows, r => r.StartsWith("I-87084W,ReadCounter,ReadCounter 0,"));
        }

        [Fact]
        public void AutoConfiguredOnline_LocksTheSettingControls()
        {
            // An auto-configured online module must show every setting control disabled. Channel 1
            // is a frequency channel so that its frequency mode combo, which a frequency channel
            // otherwise enables, is among them.
            io.module.autoConfig = true;
            device.ChTypeCode[1] = Protocol.CH_M_PERIOD;
            Run(io, false, f =>
            {
                foreach (String name in new[] { "cboDataFormat", "btnSetting", "btnFreqTimeout", "ckCh0", "btnPresetMax0",
                                                "cboFreqMode1", "ckStopOnOV0", "ckEnBBackup0", "ckXOR0", "ckLPF0", "btnLPF0" })
                    Assert.False(Get<Control>(f, name).Enabled, name);
            });
        }

        [Fact]
        public void Offline_TitleSaysSo_NoCounterReadOrClearReachesTheModule()
        {
            // Offline is set on the CIO and passed to Execute, as the example host does.
            io.isOffline = true;
            device.Counter[0] = 5;
            // A clear that reached the module would load 77 and a counter read would advance it at
            // 10 Hz; the counter staying 5 shows that neither happened.
            device.Preset[0] = 77;
            Run(io, true,
                f =>
                {
                    // Offline, the title drops the firmware and carries the offline tag instead.
                    Assert.Equal("I-87084W [Offline Configuration]", f.Text);
                    Click(f, "btnClr0");
                },
                f => Assert.Equal("0", Text(f, "txtVal0")));
            Assert.Equal(5u, device.Counter[0]);
        }
    }
}
