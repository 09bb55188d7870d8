// Part of the USB-ISS / OPC-R1 stand-in: the adapter's commands and the sensor's state, with
// the byte layouts OPC3 reads and writes. Not the real firmware: counts are made up from a
// fixed size distribution, and the PM values are worked out from them and the kept configuration.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace UsbIssStandIn
{
    class Device
    {
        const byte Ready = 0xF3;
        const int ConfigReadLength = 34 + 32 + 36 + 32 + 32 + 27;
        const int ConfigWriteLength = 34 + 32 + 36 + 32 + 32 + 20;

        readonly Random random = new Random();
        readonly int badHistogram;
        readonly bool noSensor;
        readonly byte muteCommand;
        readonly int muteAt;
        int muteSeen;
        bool muted;
        byte mode = 0x40;

        ushort[] binBounds;
        float[] binBoundsUm = { 0.35f, 0.46f, 0.66f, 1.0f, 1.3f, 1.7f, 2.3f, 3.0f, 4.0f, 5.2f, 6.5f, 8.0f, 10.0f, 12.0f, 14.0f, 16.0f, 17.5f };
        float[] binWeightings = Enumerable.Repeat(1f, 16).ToArray();
        float gain = 1f, flowRate = 5.5f, cutA = 1f, cutB = 2.5f, cutC = 10f;
        byte tofToSfr = 60, validationPeriod = 120, power = 3, laserDac = 200, binWeightingIndex;
        ushort maxTof = 960;
        byte[] serial = Padded("SN 000123");
        DateTime lastHistogram = DateTime.Now;
        int histogramCount;

        // The data phase of the last command: bytes to send, or a buffer for bytes written.
        byte command;
        byte[] data;
        int position;
        DateTime lastTransfer;

        /// <summary>
        /// The four arguments add faults on request. One histogram gets an inverted checksum, the
        /// sensor can be made never to answer, and one chosen occurrence of a command gets no reply
        /// to its data phase.
        /// </summary>
        public Device(int badHistogram, bool noSensor, byte muteCommand, int muteAt)
        {
            this.badHistogram = badHistogram;
            this.noSensor = noSensor;
            this.muteCommand = muteCommand;
            this.muteAt = muteAt;
            binBounds = binBoundsUm.Select(um => (ushort)(um * 250)).ToArray();
        }

        static byte[] Padded(string text)
        {
            return Encoding.ASCII.GetBytes(text.PadRight(60));
        }

        public byte[] Answer(byte[] frame, int count)
        {
            if (frame[0] == 0x5A && count >= 2)
            {
                switch (frame[1])
                {
                    case 0x01: return new byte[] { 0x07, 0x09, mode };
                    case 0x03: return Encoding.ASCII.GetBytes("00031415");
                    case 0x02:
                        if (count >= 4) mode = frame[2];
                        return new byte[] { 0xFF, 0x00 };
                }
                return new byte[] { 0x00 };
            }
            if (frame[0] != 0x61)
                return new byte[] { 0x00 };
            byte[] reply = new byte[count];
            if (mode != 0x92 || noSensor)
                return reply;
            reply[0] = 0xFF;
            if (data != null && (DateTime.Now - lastTransfer).TotalSeconds > 2)
                data = null; // a sensor gives up on an unfinished data phase
            lastTransfer = DateTime.Now;
            if (data != null && muted)
            {
                // no answer at all to the data phase of the muted command, which the sensor drops
                muted = false;
                data = null;
                return new byte[0];
            }
            for (int i = 1; i < count; i++)
                reply[i] = Exchange(frame[i]);
            return reply;
        }

        byte Exchange(byte input)
        {
            if (data == null)
                return Command(input);
            byte output = data[position];
            if (IsWrite(command))
                data[position] = input;
            if (++position == data.Length)
            {
                if (IsWrite(command))
                    Write(command, data);
                data = null;
            }
            return IsWrite(command) ? (byte)0 : output;
        }

        static bool IsWrite(byte command)
        {
            return command == 0x3A || command == 0x11 || command == 0x03 || command == 0x04 || command == 0x05 || command == 0x43;
        }

        byte Command(byte input)
        {
            command = input;
            position = 0;
            muted = input == muteCommand && ++muteSeen == muteAt;
            switch (input)
            {
                case 0x3F: data = Padded("OPC-R1 stand-in Firmware 2.00"); break;
                case 0x10: data = (byte[])serial.Clone(); break;
                case 0x12: data = new byte[] { 2, 0 }; break;
                case 0x3C: data = Config(); break;
                case 0x30: data = Histogram(true); break;
                case 0x32: data = Histogram(false).Skip(50).Take(12).ToArray(); data = data.Concat(BitConverter.GetBytes(Crc(data, 12))).ToArray(); break;
                case 0x3A: data = new byte[ConfigWriteLength]; break;
                case 0x11: data = new byte[60]; break;
                case 0x43: data = new byte[5]; break;
                case 0x03: case 0x04: case 0x05: data = new byte[1]; break;
                case 0x06: case 0x41: case 0xCF: Console.WriteLine("command 0x" + input.ToString("X2")); break;
                default: return 0x00;
            }
            return Ready;
        }

        void Write(byte command, byte[] bytes)
        {
            Console.WriteLine("write 0x" + command.ToString("X2") + ": " + BitConverter.ToString(bytes));
            switch (command)
            {
                case 0x03: power = bytes[0]; break;
                case 0x04: laserDac = bytes[0]; break;
                case 0x05: binWeightingIndex = bytes[0]; break;
                case 0x11: serial = bytes; break;
                case 0x3A:
                    BinaryReader reader = new BinaryReader(new MemoryStream(bytes));
                    for (int i = 0; i < 17; i++) binBounds[i] = reader.ReadUInt16();
                    for (int i = 0; i < 17; i++) binBoundsUm[i] = reader.ReadSingle();
                    for (int i = 0; i < 16; i++) binWeightings[i] = reader.ReadSingle();
                    gain = reader.ReadSingle();
                    cutA = reader.ReadSingle();
                    cutB = reader.ReadSingle();
                    cutC = reader.ReadSingle();
                    tofToSfr = reader.ReadByte();
                    validationPeriod = reader.ReadByte();
                    maxTof = reader.ReadUInt16();
                    break;
            }
        }

        byte[] Config()
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            foreach (ushort value in binBounds) writer.Write(value);
            foreach (float value in binBoundsUm) writer.Write(value);
            foreach (float value in binWeightings) writer.Write(value);
            writer.Write(gain);
            writer.Write(flowRate);
            writer.Write(tofToSfr);
            writer.Write(cutA);
            writer.Write(cutB);
            writer.Write(cutC);
            writer.Write(validationPeriod);
            writer.Write(power);
            writer.Write(maxTof);
            writer.Write(laserDac);
            writer.Write(binWeightingIndex);
            return stream.ToArray();
        }

        /// <summary>The 64-byte histogram; a new one starts the next sampling period.</summary>
        byte[] Histogram(bool newPeriod)
        {
            DateTime now = DateTime.Now;
            float period = (float)(now - lastHistogram).TotalSeconds;
            bool on = (power & 3) == 3;
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            double[] massPerBin = new double[16];
            ushort[] counts = new ushort[16];
            for (int i = 0; i < 16; i++)
            {
                counts[i] = on ? (ushort)Math.Min(65535, 40 * Math.Exp(-0.35 * i) * period * (0.7 + 0.6 * random.NextDouble())) : (ushort)0;
                double diameter = (binBoundsUm[i] + binBoundsUm[i + 1]) / 2;
                // per ml × µm³ × weighting × 1.65 g/cm³ gives µg/m³
                massPerBin[i] = counts[i] / Math.Max(period, 1e-6) / flowRate * Math.PI / 6 * Math.Pow(diameter, 3) * binWeightings[i] * 1.65;
                writer.Write(counts[i]);
            }
            for (int i = 0; i < 4; i++) writer.Write(on ? (byte)random.Next(20, 40) : (byte)0);
            writer.Write(flowRate);
            writer.Write((ushort)((67.2 + 0.5 * random.NextDouble()) / 175 * 65535)); // 22.2 to 22.7 °C
            writer.Write((ushort)((45 + random.NextDouble()) / 100 * 65535)); // about 45 %RH
            writer.Write(period);
            writer.Write(on ? (byte)random.Next(0, 4) : (byte)0);
            writer.Write(on ? (byte)random.Next(0, 3) : (byte)0);
            foreach (float cut in new[] { cutA, cutB, cutC })
                writer.Write((float)Enumerable.Range(0, 16).Where(i => (binBoundsUm[i] + binBoundsUm[i + 1]) / 2 <= cut).Sum(i => massPerBin[i]));
            byte[] histogram = stream.ToArray();
            ushort crc = Crc(histogram, 62);
            if (newPeriod)
            {
                lastHistogram = now;
                Console.WriteLine("histogram " + string.Join(" ", counts) + " period " + period.ToString("R", CultureInfo.InvariantCulture));
                if (++histogramCount == badHistogram)
                    crc ^= 0xFFFF;
            }
            return histogram.Concat(BitConverter.GetBytes(crc)).ToArray();
        }

        /// <summary>MODBUS CRC: start 0xFFFF, reflected polynomial 0xA001.</summary>
        static ushort Crc(byte[] bytes, int count)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < count; i++)
            {
                crc ^= bytes[i];
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
            }
            return crc;
        }
    }
}
