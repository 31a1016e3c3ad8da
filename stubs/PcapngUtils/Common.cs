/*
 * Stand-in for the PcapngUtils library (not served here), written from the program's callers
 * (PcapImporter, WFSPcapPacket): the packet, reader and delegate types they use.
 */
using System;
using System.Threading;

namespace PcapngUtils.Common
{
    /// <summary>
    /// One captured packet: its capture time and its bytes.
    /// </summary>
    public interface IPacket
    {
        /// <summary>Capture time, whole seconds since the Unix epoch.</summary>
        ulong Seconds { get; }
        /// <summary>Microseconds past Seconds.</summary>
        ulong Microseconds { get; }
        /// <summary>The captured bytes.</summary>
        byte[] Data { get; }
    }

    /// <summary>
    /// Delegates of the reader events.
    /// </summary>
    public static class CommonDelegates
    {
        /// <summary>Raised for each packet read.</summary>
        public delegate void ReadPacketEventDelegate(object context, IPacket packet);

        /// <summary>Raised when reading fails.</summary>
        public delegate void ExceptionEventDelegate(object sender, Exception exception);
    }

    /// <summary>
    /// Reads the packets of a capture file and raises an event for each.
    /// </summary>
    public interface IReader : IDisposable
    {
        /// <summary>Raised for each packet read.</summary>
        event CommonDelegates.ReadPacketEventDelegate OnReadPacketEvent;

        /// <summary>Raised when reading fails; without a handler the error is thrown instead.</summary>
        event CommonDelegates.ExceptionEventDelegate OnExceptionEvent;

        /// <summary>Reads every packet to the end of the file, on the calling thread.</summary>
        void ReadPackets(CancellationToken cancellationToken);

        /// <summary>Closes the file.</summary>
        void Close();
    }

    /// <summary>
    /// A packet read from a file.
    /// </summary>
    internal class FilePacket : IPacket
    {
        public ulong Seconds { get; set; }
        public ulong Microseconds { get; set; }
        public byte[] Data { get; set; }
    }
}
