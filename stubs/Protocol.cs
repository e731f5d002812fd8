// Stand-in for the host program's protocol library: each command is served on the module
// stand-in that the CIO reaches. A channel outside the module's channels answers an error.
using System;
using IOModule;

namespace LANNOTRA
{
    public static class Protocol
    {
        public const short NoError = 0;
        internal const short ChannelError = -1;

        public const byte CH_M_COUNTER = 0x50;
        public const byte CH_M_PERIOD = 0x51;
        public const byte CH_T_COUNTER = 0x54;
        public const byte CH_T_PERIOD = 0x55;
        public const byte CH_TM_PERIOD = 0x56;

        public static String assemName = typeof(Protocol).Assembly.GetName().Name;
        public static String assemVer = typeof(Protocol).Assembly.GetName().Version.ToString();

        // spreads a mask into one byte a bit
        public static void toBinary(UInt32 value, Int32 count, Byte[] bits)
        {
            for (Int32 i = 0; i < count; i++)
                bits[i] = (Byte)((value >> i) & 1);
        }

        public static short SetChTypeCode(CIO io, ref CmdDebug dbg, short ch, byte code)
        {
            if (!io.device.HasChannel(ch))
                return io.Serve(ref dbg, "SetChTypeCode " + ch, null);
            io.device.Advance();
            io.device.ChTypeCode[ch] = code;
            return io.Serve(ref dbg, "SetChTypeCode " + ch + " " + code.ToString("X2"), "OK");
        }

        public static short GetChTypeCode(CIO io, ref CmdDebug dbg, short ch, ref byte code)
        {
            if (!io.device.HasChannel(ch))
                return io.Serve(ref dbg, "GetChTypeCode " + ch, null);
            code = io.device.ChTypeCode[ch];
            return io.Serve(ref dbg, "GetChTypeCode " + ch, code.ToString("X2"));
        }
    }

    public static class CFProtocol
    {
        public const short NoError = 0;

        public static short GetFreqTimeout_CF(CIO io, ref CmdDebug dbg, ref short timeout)
        {
            timeout = io.device.FreqTimeout;
            return io.Serve(ref dbg, "GetFreqTimeout", timeout.ToString());
        }

        public static short SetFreqTimeout_CF(CIO io, ref CmdDebug dbg, short timeout)
        {
            io.device.FreqTimeout = timeout;
            return io.Serve(ref dbg, "SetFreqTimeout " + timeout, "OK");
        }

        public static short ClearCounter_CF(CIO io, ref CmdDebug dbg, short ch)
        {
            if (!io.device.HasChannel(ch))
                return io.Serve(ref dbg, "ClearCounter " + ch, null);
            io.device.Clear(ch);
            return io.Serve(ref dbg, "ClearCounter " + ch, "OK");
        }

        public static short ReadDI_XOR_LPF(CIO io, ref CmdDebug dbg, ref uint di, ref uint lpf, byte[] diBits, byte[] lpfBits)
        {
            di = lpf = io.device.ReadDI();
            Protocol.toBinary(di, diBits.Length, diBits);
            Protocol.toBinary(lpf, lpfBits.Length, lpfBits);
            return io.Serve(ref dbg, "ReadDI_XOR_LPF", di.ToString("X2"));
        }

        public static short EnableBatteryBackup_CF(CIO io, ref CmdDebug dbg, short mask)
        {
            io.device.BatteryBackup = mask;
            return io.Serve(ref dbg, "EnableBatteryBackup " + mask.ToString("X2"), "OK");
        }

        public static short GetBatteryBackup_CF(CIO io, ref CmdDebug dbg, ref int mask)
        {
            mask = io.device.BatteryBackup;
            return io.Serve(ref dbg, "GetBatteryBackup", mask.ToString("X2"));
        }

        public static short SetPresetCounterValue_CF(CIO io, ref CmdDebug dbg, short ch, uint value)
        {
            if (!io.device.HasChannel(ch))
                return io.Serve(ref dbg, "SetPreset " + ch, null);
            io.device.Preset[ch] = value;
            return io.Serve(ref dbg, "SetPreset " + ch + " " + value, "OK");
        }

        public static short GetPresetCounterValue_CF(CIO io, ref CmdDebug dbg, short ch, ref uint value)
        {
            if (!io.device.HasChannel(ch))
                return io.Serve(ref dbg, "GetPreset " + ch, null);
            value = io.device.Preset[ch];
            return io.Serve(ref dbg, "GetPreset " + ch, value.ToString());
        }

        public static short SetMaxCounter_CF(CIO io, ref CmdDebug dbg, short ch, uint value)
        {
            if (!io.device.HasChannel(ch))
                return io.Serve(ref dbg, "SetMax " + ch, null);
            io.device.Max[ch] = value;
            return io.Serve(ref dbg, "SetMax " + ch + " " + value, "OK");
        }

        public static short GetMaxCounter_CF(CIO io, ref CmdDebug dbg, short ch, ref uint value)
        {
            if (!io.device.HasChannel(ch))
                return io.Serve(ref dbg, "GetMax " + ch, null);
            value = io.device.Max[ch];
            return io.Serve(ref dbg, "GetMax " + ch, value.ToString());
        }

        public static short SetStopCntOnOvflow_CF(CIO io, ref CmdDebug dbg, short mask)
        {
            io.device.StopOnOverflow = mask;
            return io.Serve(ref dbg, "SetStopOnOverflow " + mask.ToString("X2"), "OK");
        }

        public static short GetStopCntOnOvflow_CF(CIO io, ref CmdDebug dbg, ref short mask)
        {
            mask = io.device.StopOnOverflow;
            return io.Serve(ref dbg, "GetStopOnOverflow", mask.ToString("X2"));
        }

        // ch -1: the mask of all channels; else 0 or 1 for that channel
        public static short SetCounterStatus_CF(CIO io, ref CmdDebug dbg, short ch, short value)
        {
            if (ch != -1 && !io.device.HasChannel(ch))
                return io.Serve(ref dbg, "SetCounterEnable " + ch, null);
            io.device.Advance();
            if (ch == -1)
                io.device.CounterEnable = value;
            else
                io.device.CounterEnable = (short)((io.device.CounterEnable & ~(1 << ch)) | ((value & 1) << ch));
            return io.Serve(ref dbg, "SetCounterEnable " + ch + " " + value.ToString("X2"), "OK");
        }

        public static short GetCounterStatus_CF(CIO io, ref CmdDebug dbg, short ch, ref short value)
        {
            if (ch != -1 && !io.device.HasChannel(ch))
                return io.Serve(ref dbg, "GetCounterEnable " + ch, null);
            value = (short)(ch == -1 ? io.device.CounterEnable : (io.device.CounterEnable >> ch) & 1);
            return io.Serve(ref dbg, "GetCounterEnable " + ch, value.ToString("X2"));
        }

        public static short SetXOR_CF(CIO io, ref CmdDebug dbg, short mask)
        {
            io.device.XOR = mask;
            return io.Serve(ref dbg, "SetXOR " + mask.ToString("X2"), "OK");
        }

        public static short GetXOR_CF(CIO io, ref CmdDebug dbg, ref short mask)
        {
            mask = io.device.XOR;
            return io.Serve(ref dbg, "GetXOR", mask.ToString("X2"));
        }

        public static short SetFreqMode_CF(CIO io, ref CmdDebug dbg, short mask)
        {
            io.device.HighSpeed = mask;
            return io.Serve(ref dbg, "SetFreqMode " + mask.ToString("X2"), "OK");
        }

        public static short GetFreqMode_CF(CIO io, ref CmdDebug dbg, ref short mask)
        {
            mask = io.device.HighSpeed;
            return io.Serve(ref dbg, "GetFreqMode", mask.ToString("X2"));
        }

        public static short SetFilterStatus_CF(CIO io, ref CmdDebug dbg, short mask)
        {
            io.device.LowPassFilter = mask;
            return io.Serve(ref dbg, "SetFilterStatus " + mask.ToString("X2"), "OK");
        }

        public static short GetFilterStatus_CF(CIO io, ref CmdDebug dbg, ref short mask)
        {
            mask = io.device.LowPassFilter;
            return io.Serve(ref dbg, "GetFilterStatus", mask.ToString("X2"));
        }

        public static short SetLowPassFilter_CF(CIO io, ref CmdDebug dbg, short ch, int time)
        {
            if (!io.device.HasChannel(ch))
                return io.Serve(ref dbg, "SetFilterTime " + ch, null);
            io.device.FilterTime[ch] = time;
            return io.Serve(ref dbg, "SetFilterTime " + ch + " " + time, "OK");
        }

        public static short GetLowPassFilter_CF(CIO io, ref CmdDebug dbg, short ch, ref int time)
        {
            if (!io.device.HasChannel(ch))
                return io.Serve(ref dbg, "GetFilterTime " + ch, null);
            time = io.device.FilterTime[ch];
            return io.Serve(ref dbg, "GetFilterTime " + ch, time.ToString());
        }

        // the frequency in Hz
        public static short FloatFreq_CF(CIO io, ref CmdDebug dbg, short ch, ref float freq)
        {
            if (!io.device.HasChannel(ch))
                return io.Serve(ref dbg, "ReadFrequency " + ch, null);
            freq = (float)io.device.PulseRate[ch];
            return io.Serve(ref dbg, "ReadFrequency " + ch, freq.ToString());
        }

        // a frequency channel's rate as a whole number, else the channel's counter
        public static short GetCounter_Freq_CF(CIO io, ref CmdDebug dbg, short ch, CounterType type, ref int value)
        {
            if (!io.device.HasChannel(ch))
                return io.Serve(ref dbg, "ReadCounter " + ch, null);
            io.device.Advance();
            if (io.device.ChTypeCode[ch] == Protocol.CH_M_PERIOD)
                value = (int)io.device.PulseRate[ch];
            else
                value = (int)io.device.Counter[ch];
            return io.Serve(ref dbg, "ReadCounter " + ch, value.ToString());
        }

        // ch -1: the overflow bits of all channels
        public static short Get_CF_Overflow(CIO io, ref CmdDebug dbg, short ch, CounterType type, ref short mask)
        {
            io.device.Advance();
            mask = io.device.Overflow;
            return io.Serve(ref dbg, "ReadOverflow " + ch, mask.ToString("X2"));
        }
    }

    public static class DIOProtocol
    {
        public static short ReadDICnt(CIO io, ref CmdDebug dbg, short ch, ref uint cnt)
        {
            if (!io.device.HasChannel(ch))
                return io.Serve(ref dbg, "ReadDICnt " + ch, null);
            io.device.Advance();
            cnt = io.device.Counter[ch];
            return io.Serve(ref dbg, "ReadDICnt " + ch, cnt.ToString());
        }

        public static short ClearDICnt(CIO io, ref CmdDebug dbg, short ch)
        {
            if (!io.device.HasChannel(ch))
                return io.Serve(ref dbg, "ClearDICnt " + ch, null);
            io.device.Clear(ch);
            return io.Serve(ref dbg, "ClearDICnt " + ch, "OK");
        }
    }
}
