/*
 * Stand-in for the PcapngUtils library (not served here), written from the program's callers:
 * IReaderFactory.GetReader picks a classic pcap or a pcapng reader by the file's magic number.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using PcapngUtils.Common;

namespace PcapngUtils
{
    /// <summary>
    /// Opens a capture file with the reader its format needs.
    /// </summary>
    public static class IReaderFactory
    {
        /// <summary>
        /// Returns a reader for a classic pcap or a pcapng file; any other content throws
        /// ArgumentException.
        /// </summary>
        public static IReader GetReader(string path)
        {
            uint magic;
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                var head = new byte[4];
                if (stream.Read(head, 0, 4) != 4)
                {
                    throw new ArgumentException("File is too short to be a capture: " + path);
                }
                magic = BitConverter.ToUInt32(head, 0);
            }

            switch (magic)
            {
                case 0xA1B2C3D4:
                case 0xD4C3B2A1:
                case 0xA1B23C4D:
                case 0x4D3CB2A1:
                    return new PcapReader(path);
                case 0x0A0D0D0A:
                    return new PcapNgReader(path);
                default:
                    throw new ArgumentException("File is neither pcap nor pcapng: " + path);
            }
        }
    }

    /// <summary>
    /// Common part of the two readers: the open file and the events.
    /// </summary>
    internal abstract class ReaderBase : IReader
    {
        protected readonly BinaryReader reader;

        public event CommonDelegates.ReadPacketEventDelegate OnReadPacketEvent;
        public event CommonDelegates.ExceptionEventDelegate OnExceptionEvent;

        protected ReaderBase(string path)
        {
            reader = new BinaryReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
        }

        public void ReadPackets(CancellationToken cancellationToken)
        {
            try
            {
                ReadAll(cancellationToken);
            }
            catch (Exception ex)
            {
                var handler = OnExceptionEvent;
                if (handler == null)
                {
                    throw;
                }
                handler(this, ex);
            }
        }

        protected abstract void ReadAll(CancellationToken cancellationToken);

        protected void Raise(IPacket packet)
        {
            OnReadPacketEvent?.Invoke(this, packet);
        }

        protected bool AtEnd => reader.BaseStream.Position >= reader.BaseStream.Length;

        protected byte[] ReadExactly(long count)
        {
            if (count < 0 || count > reader.BaseStream.Length - reader.BaseStream.Position)
            {
                throw new EndOfStreamException("Capture record runs past the end of the file.");
            }
            return reader.ReadBytes((int)count);
        }

        protected static uint Swap(uint value, bool swap)
        {
            if (!swap)
            {
                return value;
            }
            return (value >> 24) | ((value >> 8) & 0xFF00) | ((value << 8) & 0xFF0000) | (value << 24);
        }

        protected static ushort Swap(ushort value, bool swap)
        {
            return swap ? (ushort)((value >> 8) | (value << 8)) : value;
        }

        public void Close()
        {
            reader.Close();
        }

        public void Dispose()
        {
            Close();
        }
    }

    /// <summary>
    /// Classic libpcap file: 24-byte header, then 16-byte record headers each followed by its bytes.
    /// </summary>
    internal class PcapReader : ReaderBase
    {
        public PcapReader(string path) : base(path)
        {
        }

        protected override void ReadAll(CancellationToken cancellationToken)
        {
            byte[] header = ReadExactly(24);
            uint magic = BitConverter.ToUInt32(header, 0);
            bool swap = magic == 0xD4C3B2A1 || magic == 0x4D3CB2A1;
            bool nanoseconds = magic == 0xA1B23C4D || magic == 0x4D3CB2A1;

            while (!AtEnd && !cancellationToken.IsCancellationRequested)
            {
                byte[] record = ReadExactly(16);
                uint seconds = Swap(BitConverter.ToUInt32(record, 0), swap);
                uint fraction = Swap(BitConverter.ToUInt32(record, 4), swap);
                uint included = Swap(BitConverter.ToUInt32(record, 8), swap);
                byte[] data = ReadExactly(included);
                Raise(new FilePacket
                {
                    Seconds = seconds,
                    Microseconds = nanoseconds ? fraction / 1000 : fraction,
                    Data = data
                });
            }
        }
    }

    /// <summary>
    /// pcapng file: section header, interface description, enhanced/simple/obsolete packet blocks;
    /// other blocks are skipped.
    /// </summary>
    internal class PcapNgReader : ReaderBase
    {
        private bool swap;
        private readonly List<ulong> unitsPerSecond = new List<ulong>();

        public PcapNgReader(string path) : base(path)
        {
        }

        protected override void ReadAll(CancellationToken cancellationToken)
        {
            while (!AtEnd && !cancellationToken.IsCancellationRequested)
            {
                byte[] head = ReadExactly(8);
                uint type = BitConverter.ToUInt32(head, 0);
                if (type == 0x0A0D0D0A)
                {
                    // The byte-order magic decides the order of everything in this section.
                    byte[] bom = ReadExactly(4);
                    swap = BitConverter.ToUInt32(bom, 0) != 0x1A2B3C4D;
                    if (swap && BitConverter.ToUInt32(bom, 0) != 0x4D3C2B1A)
                    {
                        throw new InvalidDataException("Bad pcapng byte-order magic.");
                    }
                    unitsPerSecond.Clear();
                    uint sectionLength = Swap(BitConverter.ToUInt32(head, 4), swap);
                    ReadBody(sectionLength, 12);
                    continue;
                }

                type = Swap(type, swap);
                uint length = Swap(BitConverter.ToUInt32(head, 4), swap);
                if (length < 12 || length % 4 != 0)
                {
                    throw new InvalidDataException("Bad pcapng block length " + length + ".");
                }
                byte[] body = ReadBody(length, 8);

                if (type == 1)
                {
                    unitsPerSecond.Add(ReadInterfaceResolution(body));
                }
                else if (type == 6 || type == 2)
                {
                    // Enhanced (6) and obsolete (2) packet blocks: interface, 64-bit time, lengths, data.
                    int iface = type == 6 ? (int)Swap(BitConverter.ToUInt32(body, 0), swap) : Swap(BitConverter.ToUInt16(body, 0), swap);
                    ulong high = Swap(BitConverter.ToUInt32(body, 4), swap);
                    ulong low = Swap(BitConverter.ToUInt32(body, 8), swap);
                    uint captured = Swap(BitConverter.ToUInt32(body, 12), swap);
                    if (20 + captured > body.Length)
                    {
                        throw new InvalidDataException("Packet block data runs past the block.");
                    }
                    byte[] data = new byte[captured];
                    Array.Copy(body, 20, data, 0, captured);
                    ulong units = iface < unitsPerSecond.Count ? unitsPerSecond[iface] : 1000000UL;
                    ulong time = (high << 32) | low;
                    Raise(new FilePacket
                    {
                        Seconds = time / units,
                        Microseconds = (time % units) * 1000000UL / units,
                        Data = data
                    });
                }
                else if (type == 3)
                {
                    // Simple packet block: original length, then the data; it carries no time.
                    uint original = Swap(BitConverter.ToUInt32(body, 0), swap);
                    int captured = (int)Math.Min(original, (uint)(body.Length - 4));
                    byte[] data = new byte[captured];
                    Array.Copy(body, 4, data, 0, captured);
                    Raise(new FilePacket { Data = data });
                }
            }
        }

        /// <summary>
        /// Reads the rest of a block whose first <paramref name="alreadyRead"/> bytes were read, and
        /// returns its body without the trailing length.
        /// </summary>
        private byte[] ReadBody(uint totalLength, int alreadyRead)
        {
            if (totalLength < alreadyRead + 4)
            {
                throw new InvalidDataException("Bad pcapng block length " + totalLength + ".");
            }
            byte[] rest = ReadExactly(totalLength - alreadyRead);
            byte[] body = new byte[rest.Length - 4];
            Array.Copy(rest, body, body.Length);
            return body;
        }

        /// <summary>
        /// Time units per second of an interface: the if_tsresol option, microseconds by default.
        /// </summary>
        private ulong ReadInterfaceResolution(byte[] body)
        {
            int offset = 8;
            while (offset + 4 <= body.Length)
            {
                ushort code = Swap(BitConverter.ToUInt16(body, offset), swap);
                ushort length = Swap(BitConverter.ToUInt16(body, offset + 2), swap);
                if (code == 0)
                {
                    break;
                }
                if (code == 9 && length >= 1 && offset + 4 < body.Length)
                {
                    byte value = body[offset + 4];
                    int exponent = value & 0x7F;
                    ulong baseValue = (value & 0x80) != 0 ? 2UL : 10UL;
                    ulong result = 1;
                    for (int i = 0; i < exponent && result < ulong.MaxValue / baseValue; i++)
                    {
                        result *= baseValue;
                    }
                    return result;
                }
                offset += 4 + ((length + 3) & ~3);
            }
            return 1000000UL;
        }
    }
}
