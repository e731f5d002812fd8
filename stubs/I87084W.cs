// Stand-in for the I-87084W module itself: 8 counter/frequency channels, each fed a steady
// pulse train (PulseRate, in Hz) and a DI level. It holds what the module's commands set.
using System;
using System.Diagnostics;

namespace LANNOTRA
{
    public class I87084W
    {
        public const Int16 Channels = 8;

        public Byte TypeCode = 0x50;
        public Byte DataFormat = 0;
        public Byte[] ChTypeCode = { 0x50, 0x50, 0x50, 0x50, 0x50, 0x50, 0x50, 0x50 };
        public UInt32[] Preset = new UInt32[Channels];
        public UInt32[] Max = { UInt32.MaxValue, UInt32.MaxValue, UInt32.MaxValue, UInt32.MaxValue,
                                UInt32.MaxValue, UInt32.MaxValue, UInt32.MaxValue, UInt32.MaxValue };
        public Int32[] FilterTime = new Int32[Channels];
        public UInt32[] Counter = new UInt32[Channels];

        // module-wide masks, one bit a channel
        public Int16 CounterEnable = 0xFF;
        public Int16 XOR = 0;
        public Int16 LowPassFilter = 0;
        public Int16 HighSpeed = 0;
        public Int16 StopOnOverflow = 0;
        public Int16 BatteryBackup = 0;
        public Int16 Overflow = 0;
        public Int16 FreqTimeout = 0;

        // the inputs
        public Double[] PulseRate = { 10, 20, 30, 40, 50, 60, 70, 80 };
        public Byte[] DILevel = new Byte[Channels];

        readonly Stopwatch clock = Stopwatch.StartNew();
        Double lastRead = 0;
        readonly Double[] carry = new Double[Channels];

        internal bool HasChannel(Int16 ch)
        {
            return ch >= 0 && ch < Channels;
        }

        bool IsSet(Int16 mask, Int16 ch)
        {
            return ((mask >> ch) & 1) == 1;
        }

        // Adds to each enabled counter the pulses it received since the last read.
        internal void Advance()
        {
            Double now = clock.Elapsed.TotalSeconds;
            for (Int16 ch = 0; ch < Channels; ch++)
            {
                Double pulses = PulseRate[ch] * (now - lastRead) + carry[ch];
                if (!IsSet(CounterEnable, ch) || ChTypeCode[ch] == Protocol.CH_M_PERIOD)
                    pulses = 0;
                carry[ch] = pulses - Math.Floor(pulses);
                Int64 count = Counter[ch] + (Int64)Math.Floor(pulses);
                if (ChTypeCode[ch] == Protocol.CH_M_COUNTER && count > Max[ch])
                {
                    Overflow |= (Int16)(1 << ch);
                    if (IsSet(StopOnOverflow, ch))
                        count = Max[ch];
                    else
                        count = Preset[ch] + (count - Max[ch] - 1) % Math.Max(1L, (Int64)Max[ch] - Preset[ch] + 1);
                }
                Counter[ch] = (UInt32)count;
            }
            lastRead = now;
        }

        internal void Clear(Int16 ch)
        {
            Advance();
            Counter[ch] = Preset[ch];
            Overflow &= (Int16)~(1 << ch);
        }

        // each DI level XOR the channel's XOR bit, as a mask
        internal UInt32 ReadDI()
        {
            UInt32 di = 0;
            for (Int16 ch = 0; ch < Channels; ch++)
                di |= (UInt32)((DILevel[ch] ^ (XOR >> ch)) & 1) << ch;
            return di;
        }
    }
}
