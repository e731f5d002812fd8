/*
 * Configures the channels of a counter module from a settings form. Each handler turns a control
 * change into commands sent through gIO and, when the last command returns NoError, reads the
 * setting back so the control shows what the module holds. Per-channel controls are gathered into
 * eight-element arrays indexed by the channel number parsed from the sender's Tag. Mask settings
 * (stop on overflow, counter enable, XOR, frequency mode, filter enable) are kept in per-channel
 * byte arrays and always sent as one mask covering every channel. Mode changes flow from
 * SetChCntMode to GetChannelConfig to ReArrangeUI, which refreshes useChTypeCode and enables
 * controls to match it.
 */
using System;
using System.Windows.Forms;

namespace LANNOTRA
{
    public partial class ModuleSettingsForm : Form
    {
        //-------------------------------------------------------------------
        // for Counter module
        //-------------------------------------------------------------------
        private void SetChCntMode(Object sender, EventArgs e)
        {
            // status starts at NoError so a selection that needs no command still passes the check
            // at the end and triggers the re-read.
            short i = 0, status = CFProtocol.NoError, mode;
            byte bChType;
            // Index i of this array is the mode combo of channel i, matching the Tag numbers 0 to
            // 7.
            ComboBox[] cbo = {
                                  cboChMode0, 
                                  cboChMode1,
                                  cboChMode2,
                                  cboChMode3, 
                                  cboChMode4, 
                                  cboChMode5,
                                  cboChMode6,
                                  cboChMode7,
                              };
            // activated is cleared by the Get methods while they write controls, so programmatic
            // changes return here without sending commands.
            if (!activated)
                return;
            // The Tag must hold the channel number as text; Int16.Parse throws if it is missing or
            // not a number.
            i = Int16.Parse(((Control)sender).Tag.ToString());
            mode = (short)cbo[i].SelectedIndex;
            // The decision uses the cached type code, not a fresh read, so the cache must match
            // the module for the right branch to be chosen.
            bChType = useChTypeCode[i];
            status = CFProtocol.NoError;
            CmdDebug dbg = new CmdDebug("SetChCounterMode");

            // When the cached type already equals the target type the inner case just breaks; a
            // type code not listed in any inner switch also sends nothing.
            switch (mode)
            {
                case 0: // Normal
                    switch (bChType)
                    {
                        // Already a plain counter, so nothing is sent.
                        case Protocol.CH_M_COUNTER: // M counter, 
                            break;
                        // Going from M period to M counter touches only this channel, because
                        // neither M type occupies a pair.
                        case Protocol.CH_M_PERIOD:// M period
                            status = Protocol.SetChTypeCode(gIO, ref dbg, i, Protocol.CH_M_COUNTER);
                            break;
                        case Protocol.CH_T_COUNTER:// T counter
                        case Protocol.CH_T_PERIOD:// T period
                        case Protocol.CH_TM_PERIOD:// TM period
                            // Leaving a paired T or TM type frees both channels of the pair. For
                            // example i = 5 is odd, so channels 4 and 5 are both set to M counter;
                            // i = 4 would also give channels 4 and 5.
                            if ((i % 2) == 0) // counter CH0, CH2, CH4,...
                            {
                                status = Protocol.SetChTypeCode(gIO, ref dbg, i, Protocol.CH_M_COUNTER);
                                status = Protocol.SetChTypeCode(gIO, ref dbg, (short)(i + 1), Protocol.CH_M_COUNTER);
                            }
                            else // counter CH1, CH3, CH5,...
                            {
                                status = Protocol.SetChTypeCode(gIO, ref dbg, (short)(i - 1), Protocol.CH_M_COUNTER);
                                status = Protocol.SetChTypeCode(gIO, ref dbg, i, Protocol.CH_M_COUNTER);
                            }
                            break;
                    } break;

                case 1:// Frequency
                    switch (bChType)
                    {
                        // M counter to M period is a single-channel change, like the reverse case
                        // under Normal.
                        case Protocol.CH_M_COUNTER: // M counter
                            status = Protocol.SetChTypeCode(gIO, ref dbg, i, Protocol.CH_M_PERIOD);
                            break;
                        case Protocol.CH_M_PERIOD:// M period
                            break;
                        case Protocol.CH_T_COUNTER:// T counter
                        case Protocol.CH_T_PERIOD:// T period
                        case Protocol.CH_TM_PERIOD:// TM period
                            // Same pair rule as under Normal: the even channel and the one after
                            // it, or the odd channel and the one before it, both become M period.
                            if ((i % 2) == 0)
                            {
                                status = Protocol.SetChTypeCode(gIO, ref dbg, i, Protocol.CH_M_PERIOD);
                                status = Protocol.SetChTypeCode(gIO, ref dbg, (short)(i + 1), Protocol.CH_M_PERIOD);
                            }
                            else
                            {
                                status = Protocol.SetChTypeCode(gIO, ref dbg, (short)(i - 1), Protocol.CH_M_PERIOD);
                                status = Protocol.SetChTypeCode(gIO, ref dbg, i, Protocol.CH_M_PERIOD);
                            }
                            break;
                    } break;

                case 2: // Period
                    switch (bChType)
                    {
                        // Entering a paired T type from either M type always claims both channels
                        // of the pair. For i = 3 with M counter cached, channels 2 and 3 become T
                        // counter.
                        case Protocol.CH_M_COUNTER: // M counter
                        case Protocol.CH_M_PERIOD: // M period
                            if ((i % 2) == 0)
                            {
                                status = Protocol.SetChTypeCode(gIO, ref dbg, i, Protocol.CH_T_COUNTER);
                                status = Protocol.SetChTypeCode(gIO, ref dbg, (short)(i + 1), Protocol.CH_T_COUNTER);
                            }
                            else
                            {
                                status = Protocol.SetChTypeCode(gIO, ref dbg, (short)(i - 1), Protocol.CH_T_COUNTER);
                                status = Protocol.SetChTypeCode(gIO, ref dbg, i, Protocol.CH_T_COUNTER);
                            }
                            break;
                        case Protocol.CH_T_COUNTER: // T counter
                            break;
                        case Protocol.CH_T_PERIOD: // T period
                        case Protocol.CH_TM_PERIOD: // TM period
                            // Switching between paired types still rewrites both channels so the
                            // pair never holds two different type codes.
                            if ((i % 2) == 0)
                            {
                                status = Protocol.SetChTypeCode(gIO, ref dbg, i, Protocol.CH_T_COUNTER);
                                status = Protocol.SetChTypeCode(gIO, ref dbg, (short)(i + 1), Protocol.CH_T_COUNTER);
                            }
                            else
                            {
                                status = Protocol.SetChTypeCode(gIO, ref dbg, (short)(i - 1), Protocol.CH_T_COUNTER);
                                status = Protocol.SetChTypeCode(gIO, ref dbg, i, Protocol.CH_T_COUNTER);
                            }
                            break;
                    } break;

                case 3: // Period (High accuracy)
                    switch (bChType)
                    {
                        // High-accuracy period is CH_T_PERIOD; every other listed type converts
                        // the whole pair to it.
                        case Protocol.CH_M_COUNTER: // M counter
                        case Protocol.CH_M_PERIOD: // M period
                            if ((i % 2) == 0)
                            {
                                status = Protocol.SetChTypeCode(gIO, ref dbg, i, Protocol.CH_T_PERIOD);
                                status = Protocol.SetChTypeCode(gIO, ref dbg, (short)(i + 1), Protocol.CH_T_PERIOD);
                            }
                            else
                            {
                                status = Protocol.SetChTypeCode(gIO, ref dbg, (short)(i - 1), Protocol.CH_T_PERIOD);
                                status = Protocol.SetChTypeCode(gIO, ref dbg, i, Protocol.CH_T_PERIOD);
                            }
                            break;
                        case Protocol.CH_T_COUNTER: // T counter
                        case Protocol.CH_TM_PERIOD: // TM period
                            // T counter and TM period also share the pair, so both channels are
                            // rewritten to T period.
                            if ((i % 2) == 0)
                            {
                                status = Protocol.SetChTypeCode(gIO, ref dbg, i, Protocol.CH_T_PERIOD);
                                status = Protocol.SetChTypeCode(gIO, ref dbg, (short)(i + 1), Protocol.CH_T_PERIOD);
                            }
                            else
                            {
                                status = Protocol.SetChTypeCode(gIO, ref dbg, (short)(i - 1), Protocol.CH_T_PERIOD);
                                status = Protocol.SetChTypeCode(gIO, ref dbg, i, Protocol.CH_T_PERIOD);
                            }
                            break;
                        case Protocol.CH_T_PERIOD: // T period
                            break;
                    } break;

                case 4: // Period (Fast response)
                    switch (bChType)
                    {
                        // Fast-response period is CH_TM_PERIOD and is applied to both channels of
                        // the pair.
                        case Protocol.CH_M_COUNTER: // M counter
                        case Protocol.CH_M_PERIOD: // M period
                            if ((i % 2) == 0)
                            {
                                status = Protocol.SetChTypeCode(gIO, ref dbg, i, Protocol.CH_TM_PERIOD);
                                status = Protocol.SetChTypeCode(gIO, ref dbg, (short)(i + 1), Protocol.CH_TM_PERIOD);
                            }
                            else
                            {
                                status = Protocol.SetChTypeCode(gIO, ref dbg, (short)(i - 1), Protocol.CH_TM_PERIOD);
                                status = Protocol.SetChTypeCode(gIO, ref dbg, i, Protocol.CH_TM_PERIOD);
                            }
                            break;
                        case Protocol.CH_TM_PERIOD: // TM period
                            break;
                        // Both other paired types convert the pair to TM period in the same
                        // even/odd order.
                        case Protocol.CH_T_COUNTER: // T counter
                        case Protocol.CH_T_PERIOD: // T period
                            if ((i % 2) == 0)
                            {
                                status = Protocol.SetChTypeCode(gIO, ref dbg, i, Protocol.CH_TM_PERIOD);
                                status = Protocol.SetChTypeCode(gIO, ref dbg, (short)(i + 1), Protocol.CH_TM_PERIOD);
                            }
                            else
                            {
                                status = Protocol.SetChTypeCode(gIO, ref dbg, (short)(i - 1), Protocol.CH_TM_PERIOD);
                                status = Protocol.SetChTypeCode(gIO, ref dbg, i, Protocol.CH_TM_PERIOD);
                            }
                            break;
                    } break;
            }

            // Only the status of the last command sent is tested. Both channels of the pair are
            // read back even when only one was written, which refreshes the cache and controls for
            // the neighbour too; the indices stay within 0 to 7 because an even i is at most 6 and
            // an odd i at least 1.
            if (status == CFProtocol.NoError)
            {
                if ((i % 2) == 0)
                {
                    GetChannelConfig(i);
                    GetChannelConfig((short)(i + 1));
                }
                else
                {
                    GetChannelConfig((short)(i - 1));
                    GetChannelConfig(i);
                }
            }
        }
        /// <summary>
        /// Reads one channel's type code, stores it in useChTypeCode, selects the matching mode
        /// combo entry and lets ReArrangeUI enable the controls. The combo index mapping here is
        /// the inverse of the mode switch in SetChCntMode.
        /// </summary>
        private void GetChannelConfig(short chIndex)
        {
            byte bChType = 0;
            short status = Protocol.NoError;
            ComboBox[] chMode = {
                                    cboChMode0, 
                                    cboChMode1,
                                    cboChMode2,
                                    cboChMode3, 
                                    cboChMode4, 
                                    cboChMode5,
                                    cboChMode6,
                                    cboChMode7,
                                };
            // The label given to CmdDebug names the command for its debug record.
            CmdDebug dbg = new CmdDebug("GetChCounterMode");
            
            // On failure the cache keeps its old value, while the combo switch below still uses
            // the local bChType.
            status = Protocol.GetChTypeCode(gIO, ref dbg, chIndex, ref bChType);
            if (status == Protocol.NoError)
                useChTypeCode[chIndex] = bChType;

            // A type code with no case here leaves the combo selection as it was.
            switch (bChType)
            {
                case Protocol.CH_M_COUNTER:
                    chMode[chIndex].SelectedIndex = 0;
                    break;
                case Protocol.CH_M_PERIOD:
                    chMode[chIndex].SelectedIndex = 1;
                    break;
                case Protocol.CH_T_COUNTER:
                    chMode[chIndex].SelectedIndex = 2;
                    break;
                case Protocol.CH_T_PERIOD:
                    chMode[chIndex].SelectedIndex = 3;
                    break;
                case Protocol.CH_TM_PERIOD:
                    chMode[chIndex].SelectedIndex = 4;
                    break;
            }
            // ReArrangeUI works from the cache, not from bChType, so it reflects the last
            // successful read.
            ReArrangeUI(chIndex);
        }
        /// <summary>
        /// Enables or disables one channel's controls by its cached type code and fills the enabled
        /// fields from the module. Fields that do not apply show "none" in place of a value.
        /// </summary>
        private void ReArrangeUI(short chIndex)
        {
            TextBox[] txtPreset = {
                                      txtPreset0, 
                                      txtPreset1, 
                                      txtPreset2, 
                                      txtPreset3, 
                                      txtPreset4, 
                                      txtPreset5, 
                                      txtPreset6, 
                                      txtPreset7, 
                                  };
            TextBox[] txtMax = {
                                   txtMax0, 
                                   txtMax1,
                                   txtMax2, 
                                   txtMax3, 
                                   txtMax4, 
                                   txtMax5, 
                                   txtMax6, 
                                   txtMax7, 
                               };
            TextBox[] txtLPFTime = {
                                       txtLPF0, 
                                       txtLPF1,
                                       txtLPF2,
                                       txtLPF3,
                                       txtLPF4, 
                                       txtLPF5,
                                       txtLPF6,
                                       txtLPF7,
                                   };
            CheckBox[] ckbStopOnOverflow = {
                                               ckStopOnOV0, 
                                               ckStopOnOV1, 
                                               ckStopOnOV2, 
                                               ckStopOnOV3,
                                               ckStopOnOV4,
                                               ckStopOnOV5,
                                               ckStopOnOV6,
                                               ckStopOnOV7,
                                           };
            CheckBox[] ckbCntEN = {
                                      ckCh0, 
                                      ckCh1,
                                      ckCh2, 
                                      ckCh3, 
                                      ckCh4, 
                                      ckCh5,
                                      ckCh6,
                                      ckCh7,
                                  };
            CheckBox[] ckbFilterState = {
                                            ckLPF0,
                                            ckLPF1,
                                            ckLPF2,
                                            ckLPF3,
                                            ckLPF4,
                                            ckLPF5,
                                            ckLPF6,
                                            ckLPF7,
                                         };
            Button[] btnSetFilter = {
                                        btnLPF0,
                                        btnLPF1,
                                        btnLPF2,
                                        btnLPF3,
                                        btnLPF4,
                                        btnLPF5,
                                        btnLPF6,
                                        btnLPF7, 
                                    };
            Button[]  btnClr = { 
                                    btnClr0, 
                                    btnClr1, 
                                    btnClr2,
                                    btnClr3, 
                                    btnClr4,
                                    btnClr5,
                                    btnClr6,
                                    btnClr7, 
                               };
            Button[] btnPreset = {
                                      btnPresetMax0,
                                      btnPresetMax1, 
                                      btnPresetMax2,
                                      btnPresetMax3,
                                      btnPresetMax4,
                                      btnPresetMax5,
                                      btnPresetMax6,
                                      btnPresetMax7,
                                  };
            ComboBox[] cboFreqMode = {
                                         cboFreqMode0,
                                         cboFreqMode1,
                                         cboFreqMode2,
                                         cboFreqMode3,
                                         cboFreqMode4,
                                         cboFreqMode5,
                                         cboFreqMode6,
                                         cboFreqMode7,
                                     };
            // A type code not listed in this switch leaves every control as it was, apart from the
            // autoConfig lock below.
            switch (useChTypeCode[chIndex])
            {
                // A plain counter uses all counter settings, so preset, max and filter time are
                // read from the module; the frequency mode combo is the only control disabled.
                case Protocol.CH_M_COUNTER:
                    txtPreset[chIndex].Enabled = true;
                    txtMax[chIndex].Enabled = true;
                    btnPreset[chIndex].Enabled = true;
                    // txtMax is enabled before this call, which matters because GetChPresetMax
                    // only writes the max field when it is enabled.
                    GetChPresetMax(chIndex);

                    ckbFilterState[chIndex].Enabled = true;
                    txtLPFTime[chIndex].Enabled = true;
                    btnSetFilter[chIndex].Enabled = true;
                    GetFilterTime(chIndex);

                    ckbCntEN[chIndex].Enabled = true;
                    ckbStopOnOverflow[chIndex].Enabled = true;
                    btnClr[chIndex].Enabled = true;

                    cboFreqMode[chIndex].Enabled = false;
                    break;

                // Frequency mode uses none of the counter settings: they are disabled and set to
                // "none", no values are read, and only the frequency mode combo is enabled.
                case Protocol.CH_M_PERIOD:
                    txtPreset[chIndex].Enabled = false;
                    txtPreset[chIndex].Text = "none";
                    txtMax[chIndex].Enabled = false;
                    txtMax[chIndex].Text = "none";
                    btnPreset[chIndex].Enabled = false;

                    ckbFilterState[chIndex].Enabled = false;
                    btnSetFilter[chIndex].Enabled = false;
                    txtLPFTime[chIndex].Enabled = false;
                    txtLPFTime[chIndex].Text = "none";

                    ckbCntEN[chIndex].Enabled = false;
                    ckbStopOnOverflow[chIndex].Enabled = false;
                    btnClr[chIndex].Enabled = false;

                    cboFreqMode[chIndex].Enabled = true;
                    break;

                // Paired T and TM types keep preset, filter, enable and clear, but have no max
                // value and no stop-on-overflow control.
                case Protocol.CH_T_COUNTER:
                case Protocol.CH_T_PERIOD:
                case Protocol.CH_TM_PERIOD:
                    txtPreset[chIndex].Enabled = true;
                    btnPreset[chIndex].Enabled = true;

                    ckbFilterState[chIndex].Enabled = true;
                    txtLPFTime[chIndex].Enabled = true;
                    btnSetFilter[chIndex].Enabled = true;

                    ckbCntEN[chIndex].Enabled = true;
                    btnClr[chIndex].Enabled = true;

                    // txtMax is disabled before GetChPresetMax runs, so that call leaves "none" in
                    // place instead of writing the module's max value.
                    txtMax[chIndex].Enabled = false;
                    txtMax[chIndex].Text = "none";
                    GetChPresetMax(chIndex);
                    GetFilterTime(chIndex);
                    ckbStopOnOverflow[chIndex].Enabled = false;

                    cboFreqMode[chIndex].Enabled = false;

                    break;
            }
            // Applied after the switch so it overrides whatever the type case enabled. Text boxes
            // and clear buttons are not in this list and keep the state the switch gave them.
            if (gIO.module.autoConfig && (!gIO.isOffline))  // keep the lock that ConfigID set
                btnPreset[chIndex].Enabled = ckbFilterState[chIndex].Enabled = btnSetFilter[chIndex].Enabled =
                    ckbCntEN[chIndex].Enabled = ckbStopOnOverflow[chIndex].Enabled = cboFreqMode[chIndex].Enabled = false;
        }
        /// <summary>
        /// Reads the preset and max values of one channel into its text boxes. Each value is
        /// written only when its read returns NoError, so a failed read leaves the old text.
        /// </summary>
        private void GetChPresetMax(short chIndex)
        {
            TextBox[] txtPreset = {
                                      txtPreset0, 
                                      txtPreset1,
                                      txtPreset2, 
                                      txtPreset3,
                                      txtPreset4, 
                                      txtPreset5, 
                                      txtPreset6, 
                                      txtPreset7, 
                                  };
            TextBox[] txtMax = {
                                   txtMax0, 
                                   txtMax1,
                                   txtMax2,
                                   txtMax3,
                                   txtMax4, 
                                   txtMax5,
                                   txtMax6,
                                   txtMax7,
                               };
            short status = CFProtocol.NoError;
            uint lPreset = 0, lMax = 0;

            // The channel number is added to the CmdDebug label so reads of different channels can
            // be told apart.
            CmdDebug dbg = new CmdDebug("GetChPreset_" + chIndex.ToString());
            status = CFProtocol.GetPresetCounterValue_CF(gIO, ref dbg,
                                    chIndex, ref lPreset);
            if (status == CFProtocol.NoError)
            {
                txtPreset[chIndex].Text = lPreset.ToString();
            }

            dbg = new CmdDebug("GetChMax_" + chIndex.ToString());
            status = CFProtocol.GetMaxCounter_CF(gIO, ref dbg,
                                    chIndex, ref lMax);
            // The max text is written only when the box is enabled, so a channel whose type
            // disables it keeps the "none" set by ReArrangeUI.
            if (status == CFProtocol.NoError && txtMax[chIndex].Enabled)
            {
                txtMax[chIndex].Text = lMax.ToString();
            }
        }
        /// <summary>
        /// Writes the preset, and the max value when its box is enabled, for the channel in the
        /// sender's Tag, then reads both back.
        /// </summary>
        private void SetChPresetMax(Object sender, EventArgs e)
        {
            TextBox[] txtPreset = {
                                      txtPreset0, 
                                      txtPreset1,
                                      txtPreset2,
                                      txtPreset3,
                                      txtPreset4,
                                      txtPreset5,
                                      txtPreset6, 
                                      txtPreset7, 
                                  };
            TextBox[] txtMax = {
                                   txtMax0, 
                                   txtMax1, 
                                   txtMax2,
                                   txtMax3,
                                   txtMax4,
                                   txtMax5,
                                   txtMax6, 
                                   txtMax7, 
                               };
            short i, status;
            uint lPreset, lMax = 0;
            CmdDebug dbg;

            i = Int16.Parse(((Control)sender).Tag.ToString());
            status = CFProtocol.NoError;
            // Both values must parse as unsigned 32-bit numbers; a disabled max box is not checked
            // and lMax stays 0. For example "-5" or "12abc" in the preset box fails the parse and
            // nothing is sent.
            if (!UInt32.TryParse(txtPreset[i].Text, out lPreset) || (txtMax[i].Enabled && !UInt32.TryParse(txtMax[i].Text, out lMax)))
            {
                GetChPresetMax(i);  // not a number: show the module's values again
                return;
            }

            dbg = new CmdDebug("SetChPreset_" + i.ToString());
            // The preset is written before the max value whenever both are sent.
            status = CFProtocol.SetPresetCounterValue_CF(gIO, ref dbg, i, lPreset);

            // The max value is sent only for channel types that enable txtMax, which in
            // ReArrangeUI is only the plain counter.
            if (txtMax[i].Enabled)
            {
                dbg = new CmdDebug("SetChMax_" + i.ToString());
                status = CFProtocol.SetMaxCounter_CF(gIO, ref dbg, i, lMax);
            }
            // status here holds the result of the last command sent, which is the max write when
            // that box is enabled.
            if (status == CFProtocol.NoError)
                GetChPresetMax(i);
        }

        /// <summary>
        /// Stores the sender checkbox's state in StopOnOvf and sends the stop-on-overflow setting
        /// for all channels as one mask, so every channel's stored bit is sent again each time.
        /// </summary>
        private void SetStopOnOvFlow(Object sender, EventArgs e)
        {
            short chIndex, sVal ,status;
            CheckBox chkBox;

            if(!activated)
                return;
            chIndex = Int16.Parse(((Control)sender).Tag.ToString());
            chkBox = (CheckBox)sender;

            if(chkBox.Checked)
                StopOnOvf[chIndex] = 1;
            else 
                StopOnOvf[chIndex] = 0;

            sVal = 0;
            // Channel i supplies bit i of the mask. For example, with channels 0 and 3 checked the
            // sum is 1 + 8 = 9.
            for(int i=0; i < ChannelCount; i++)
                sVal += (short)(StopOnOvf[i] << i);

            status = 0;
            
            CmdDebug dbg = new CmdDebug("SetStopOnOverflow");
            status = CFProtocol.SetStopCntOnOvflow_CF(gIO, ref dbg, sVal);
            // Re-reading replaces StopOnOvf and the checkboxes with the module's state, so a bit
            // the module did not accept shows up unchecked.
            if (status == CFProtocol.NoError)
                GetStopOnOverflow();
        }
        /// <summary>
        /// Reads the stop-on-overflow mask and sets each channel's checkbox from it.
        /// </summary>
        private void GetStopOnOverflow()
        {
            short status = 0, sVal=0; 
            
            CheckBox[] StopOnOverFlow = {
                                            ckStopOnOV0, 
                                            ckStopOnOV1, 
                                            ckStopOnOV2, 
                                            ckStopOnOV3, 
                                            ckStopOnOV4,
                                            ckStopOnOV5,
                                            ckStopOnOV6,
                                            ckStopOnOV7,
                                        };

            CmdDebug dbg = new CmdDebug("GetStopOnOverflow");
            status = CFProtocol.GetStopCntOnOvflow_CF(gIO, ref dbg, ref sVal);
            if (status == CFProtocol.NoError)
            {
                // toBinary is given the mask, ChannelCount and StopOnOvf, and the loop below then
                // reads StopOnOvf[i] as channel i's setting, with 1 meaning checked.
                Protocol.toBinary((UInt16)sVal, ChannelCount, StopOnOvf);

                // Clearing activated makes SetStopOnOvFlow return at once if setting Checked
                // raises it, so writing the boxes sends no commands; it is set again after the
                // loop.
                activated = false;
                for (int i = 0; i < ChannelCount; i++)
                {
                    if (StopOnOvf[i] == 1)
                        StopOnOverFlow[i].Checked = true;
                    else
                        StopOnOverFlow[i].Checked = false;
                }
                activated = true;
            }
        }
        /// <summary>
        /// Updates CntEnBit for the sender's channel and sends the counter enable mask for all
        /// channels at once. For paired T and TM types both channels of the pair take the same bit,
        /// because such a pair is enabled or disabled together.
        /// </summary>
        private void SetCntEnStatus(Object sender, EventArgs e)
        {
            short chIndex, sVal, status;
            CheckBox chkBox;
            byte bVal = 0;
            
            if(!activated)
                return;
            chIndex = Int16.Parse(((Control)sender).Tag.ToString());
            chkBox = (CheckBox)sender;
            
            if(chkBox.Checked)
                bVal = 1;
            else
                bVal = 0;

            // An M period channel, or any type not listed, changes no bit in this switch; only the
            // assignment after it sets the bit.
            switch (useChTypeCode[chIndex])
            {
                case Protocol.CH_M_COUNTER:
                    CntEnBit[chIndex] = bVal;
                    break;
                case Protocol.CH_T_COUNTER:
                case Protocol.CH_T_PERIOD:
                case Protocol.CH_TM_PERIOD:
                    // The pair is the even channel and the one after it. For example a T counter
                    // on channel 5 sets bits 4 and 5, adding 16 + 32 = 48 to the mask when
                    // checked.
                    switch (chIndex)
                    {
                        case 0:
                        case 2:
                        case 4:
                        case 6:
                            CntEnBit[chIndex] = bVal;
                            CntEnBit[chIndex + 1] = bVal;
                            break;
                        case 1:
                        case 3:
                        case 5:
                        case 7:
                            CntEnBit[chIndex - 1] = bVal;
                            CntEnBit[chIndex] = bVal;
                            break;
                    }
                    break;
            }

            if(chkBox.Checked)
                CntEnBit[chIndex] = 1;
			else CntEnBit[chIndex] = 0;

            sVal = 0;

            // Every channel's bit is rebuilt from CntEnBit, so bits changed earlier for other
            // channels are sent again.
            for (int i = 0; i < ChannelCount; i++)
                sVal += (short)(CntEnBit[i] << i);

            status = 0;

            CmdDebug dbg = new CmdDebug("SetCounterEnable");
            // -1 is passed as the channel argument together with a mask that covers all channels.
            status = CFProtocol.SetCounterStatus_CF(gIO, ref dbg, -1, sVal);
            if (status == CFProtocol.NoError)
                GetCntEnableStatus();
        }

        /// <summary>
        /// Reads the counter enable mask into CntEnBit and sets each channel's enable checkbox with
        /// activated cleared, so SetCntEnStatus does not send anything back.
        /// </summary>
        private void GetCntEnableStatus()
        {
            short status = 0, sVal = 0; 
            
            CheckBox[] Channel = {
                                     ckCh0,
                                     ckCh1, 
                                     ckCh2, 
                                     ckCh3, 
                                     ckCh4, 
                                     ckCh5, 
                                     ckCh6,
                                     ckCh7, 
                                 };
            
            CmdDebug dbg = new CmdDebug("GetCounterEnableStatus");
            status = CFProtocol.GetCounterStatus_CF(gIO, ref dbg, -1, ref sVal);
            if (status == CFProtocol.NoError)
            {
                Protocol.toBinary((UInt16)sVal, ChannelCount, CntEnBit);

                activated = false;
                for (int i = 0; i < ChannelCount; i++)
                {
                    if (CntEnBit[i] == 1)
                        Channel[i].Checked = true;
                    else
                        Channel[i].Checked = false;
                }
                activated = true;
            }
        }

        /// <summary>
        /// Stores the sender checkbox's state in XORBit and sends the XOR mask for all channels,
        /// then reads it back.
        /// </summary>
        private void SetXOR(Object sender, EventArgs e)
        {
            short chIndex, sVal, status;
            CheckBox chkBox;

            if(!activated)
                return;
            chIndex = Int16.Parse(((Control)sender).Tag.ToString());
            chkBox = (CheckBox)sender;

            if(chkBox.Checked)
                XORBit[chIndex] = 1;
            else 
                XORBit[chIndex] = 0;

            sVal = 0;
            // Same bit layout as the other masks: channel i is bit i, so channels 1 and 2 checked
            // give 2 + 4 = 6.
            for (int i = 0; i < ChannelCount; i++)
                sVal += (short)(XORBit[i] << i);

            status = 0;
            
            CmdDebug dbg = new CmdDebug("SetXOR");
            status = CFProtocol.SetXOR_CF(gIO, ref dbg, sVal);
            if (status == CFProtocol.NoError)
                GetXOR();
        }
        /// <summary>
        /// Reads the XOR mask into XORBit and writes the XOR checkboxes with activated cleared so
        /// SetXOR stays idle.
        /// </summary>
        private void GetXOR()
        {
            short status = 0, sVal = 0; ;
            CheckBox[] XOR = {
                                ckXOR0, 
                                ckXOR1, 
                                ckXOR2, 
                                ckXOR3, 
                                ckXOR4,
                                ckXOR5,
                                ckXOR6,
                                ckXOR7,
                            };

            CmdDebug dbg = new CmdDebug("GetXOR");
            status = CFProtocol.GetXOR_CF(gIO, ref dbg, ref sVal);
            if (status == CFProtocol.NoError)
            {
                Protocol.toBinary((UInt16)sVal, ChannelCount, XORBit);

                activated = false;
                for (int i = 0; i < ChannelCount; i++)
                {
                    if (XORBit[i] == 1)
                        XOR[i].Checked = true;
                    else
                        XOR[i].Checked = false;
                }
                activated = true;
            }
        }

        /// <summary>
        /// The frequency mode combo's SelectedIndex is used directly as the channel's bit, so index
        /// 0 clears it and index 1 sets it before the mask for all channels is sent.
        /// </summary>
        private void EnableHiFreq(Object sender, EventArgs e)
        {
            short chIndex, sVal, status;
            ComboBox freqMode;

            if(!activated)
                return;
            chIndex = Int16.Parse(((Control)sender).Tag.ToString());
            freqMode = (ComboBox)sender;
            
            // The new value goes into HiFreqBit before the mask is built, so the other channels
            // keep the bits from the last read or set.
            HiFreqBit[chIndex] = (byte)freqMode.SelectedIndex;

            sVal = 0;
            for(int i=0; i < ChannelCount; i++)
                sVal += (short)(HiFreqBit[i] << i);
            
            status = 0;

            CmdDebug dbg = new CmdDebug("SetHiSpeedFreq");
            status = CFProtocol.SetFreqMode_CF(gIO, ref dbg, sVal);
            if (status == CFProtocol.NoError)
                GetHiFreqMode();
        }

        /// <summary>
        /// Reads the frequency mode mask into HiFreqBit and selects each combo's entry from its
        /// channel's bit, with activated cleared so EnableHiFreq sends nothing back.
        /// </summary>
        private void GetHiFreqMode()
        {
            short status = 0, sVal = 0; ;
            ComboBox[] cboFreqMode = {
                                         cboFreqMode0, 
                                         cboFreqMode1, 
                                         cboFreqMode2, 
                                         cboFreqMode3, 
                                         cboFreqMode4,
                                         cboFreqMode5,
                                         cboFreqMode6,
                                         cboFreqMode7,
                                     };
            CmdDebug dbg = new CmdDebug("GetHiSpeedFreq");
            status = CFProtocol.GetFreqMode_CF(gIO, ref dbg, ref sVal);
            if (status == CFProtocol.NoError)
            {
                Protocol.toBinary((UInt16)sVal, ChannelCount, HiFreqBit);

                activated = false;
                for (int i = 0; i < ChannelCount; i++)
                {
                    // The stored bit becomes the combo index, so each combo needs entries for
                    // index 0 and index 1.
                    cboFreqMode[i].SelectedIndex = HiFreqBit[i];
                }
                activated = true;
            }
        }

        /// <summary>
        /// Stores the sender checkbox's state in LPFBit and sends the low-pass filter enable mask
        /// for all channels, then reads it back.
        /// </summary>
        private void EnableLowPassFilter(Object sender, EventArgs e)
        {
            short chIndex, sVal, status;
            CheckBox chkBox;
            
            if(!activated)
                return;
            chIndex = Int16.Parse(((Control)sender).Tag.ToString());
            chkBox = (CheckBox)sender;

            if(chkBox.Checked)
                LPFBit[chIndex] = 1;
            else 
                LPFBit[chIndex] = 0;
            
            sVal = 0;
            // Channel i is bit i; for example filters on channels 0, 1 and 7 give 1 + 2 + 128 =
            // 131.
            for (int i = 0; i < ChannelCount; i++)
                sVal += (short)(LPFBit[i] << i);

            status = 0;
            
            CmdDebug dbg = new CmdDebug("EnableLowPassFilter");
            status = CFProtocol.SetFilterStatus_CF(gIO, ref dbg, sVal);
            if (status == CFProtocol.NoError)
                GetFilterEnStatus();
        }
        /// <summary>
        /// Reads the filter enable mask into LPFBit and updates the filter checkboxes with
        /// activated cleared so EnableLowPassFilter sends nothing back.
        /// </summary>
        private void GetFilterEnStatus()
        {
            short status = 0, sVal = 0; ;
            CheckBox[] LowpassFilter = {
                                           ckLPF0,
                                           ckLPF1, 
                                           ckLPF2, 
                                           ckLPF3,
                                           ckLPF4, 
                                           ckLPF5, 
                                           ckLPF6,
                                           ckLPF7,
                                       };
            CmdDebug dbg = new CmdDebug("GetFilterEnableStatus");
            status = CFProtocol.GetFilterStatus_CF(gIO, ref dbg, ref sVal);
            if (status == CFProtocol.NoError)
            {
                Protocol.toBinary((UInt16)sVal, ChannelCount, LPFBit);

                activated = false;
                for (int i = 0; i < ChannelCount; i++)
                {
                    if (LPFBit[i] == 1)
                        LowpassFilter[i].Checked = true;
                    else
                        LowpassFilter[i].Checked = false;
                }
                activated = true;
            }
        }

        /// <summary>
        /// Writes one channel's low-pass filter time from its text box, then reads the value back.
        /// Unlike the checkbox handlers it does not test activated before sending.
        /// </summary>
        private void SetFilterTime(Object sender, EventArgs e)
        {
            TextBox[] txtFilterTime = {
                                          txtLPF0, 
                                          txtLPF1,
                                          txtLPF2,
                                          txtLPF3,
                                          txtLPF4,
                                          txtLPF5,
                                          txtLPF6, 
                                          txtLPF7, 
                                      };
            
            int iVal;
            short chIndex, status;

            // Convert.ToInt16 throws if the Tag text is not a number in the Int16 range.
            chIndex = System.Convert.ToInt16(((Control)sender).Tag.ToString());
            status = CFProtocol.NoError;

            CmdDebug dbg = new CmdDebug("SetChFilterTime_" + chIndex.ToString());

			// Text that is not a 32-bit integer is discarded and the box is refilled with the
			// module's value.
			if(!Int32.TryParse(txtFilterTime[chIndex].Text, out iVal))
			{
				GetFilterTime(chIndex);  // not a number: show the module's value again
				return;
			}
			// The value is clamped to 0 through 65535 before sending. For example "70000" is sent
			// as 65535 and "-3" as 0; the read-back then shows the value the module holds.
			if(iVal > 65535)
				iVal = 65535;
			else if(iVal < 0)
				iVal = 0;
            
            status = CFProtocol.SetLowPassFilter_CF(gIO, ref dbg, chIndex, iVal);
            if (status == CFProtocol.NoError)
                GetFilterTime(chIndex);
        }
        /// <summary>
        /// Reads one channel's filter time into its box; on failure the box keeps its current text.
        /// </summary>
        private void GetFilterTime(short chIndex)
        {
            TextBox[] txtFilterTime = {
                                          txtLPF0, 
                                          txtLPF1,
                                          txtLPF2,
                                          txtLPF3,
                                          txtLPF4,
                                          txtLPF5,
                                          txtLPF6, 
                                          txtLPF7, 
                                      };

            short status = 0;
            int iVal = 0;

            CmdDebug dbg = new CmdDebug("GetChFilterTime_" + chIndex.ToString());

            status = CFProtocol.GetLowPassFilter_CF(gIO, ref dbg, chIndex, ref iVal);
            if (status == CFProtocol.NoError)
                txtFilterTime[chIndex].Text = iVal.ToString();
        }
        
        /// <summary>
        /// Writes the frequency timeout from txtFreqTimeout and reads it back through
        /// GetFreqTimeout.
        /// </summary>
        private void SetFreqTimeout(Object sender, EventArgs e)
        {
            short status = 0;
            CmdDebug dbg = new CmdDebug("SetFreqTimeout");
            short val;
            int iVal;

			// Non-numeric text is not sent; the box is refilled with the module's value.
			if(!Int32.TryParse(txtFreqTimeout.Text, out iVal))
			{
				GetFreqTimeout();  // not a number: show the module's value again
				return;
			}
			// The timeout is clamped to 0 through 255; for example "300" is sent as 255 and "-1"
			// as 0.
			if(iVal > 255)
				val = 255;
			else if(iVal < 0)
				val = 0;
			else
				val = (short)iVal;

            // The read-back runs only when the write returns NoError, so after a failed write the
            // box still shows the text that was typed.
            status = CFProtocol.SetFreqTimeout_CF(gIO, ref dbg, val);
            if (status == CFProtocol.NoError)
                GetFreqTimeout();
        }

    }
}
