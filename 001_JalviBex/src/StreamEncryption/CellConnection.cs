/*
 * Connection manager declarations from cellcore.dll for requesting, polling and releasing a data
 * connection, and for mapping a URL to a destination network. ConnectionInfo is the request
 * structure passed by reference, with its field order as its native layout. The constants supply
 * values such as the status ServiceMonitor compares against and the priority levels it uses.
 */
using System;
using System.Runtime.InteropServices;

namespace StreamEncryption
{
    public class CellConnection
    {
        public const int FlagOne = 1;
        public const int FlagOneAlt = 1;
        public const int PriorityLowBackground = 8;
        public const int PriorityUserInteractive = 32768;
        public const int Flag0 = 0;
        public const int StatusConnected = 16;

        public const int Flag32 = 32;
        public const int Flag33 = 33;
        public const int Flag34 = 34;
        public const int Flag35 = 35;
        public const int Flag36 = 36;
        public const int Flag37 = 37;
        public const int Flag38 = 38;

        public const int Flag64 = 64;
        public const int Flag65 = 65;
        public const int Flag66 = 66;

        public const int Flag128 = 128;
        public const int Flag129 = 129;

        public static Guid ConnectionId;
        public static Guid AnyConnectionId;
        public static Guid DefaultConnectionId;

        [DllImport("cellcore.dll", EntryPoint = "ConnMgrMapURL")]
        public static extern int ConnMgrMapURL(string url, ref Guid destination, ref uint index);

        [DllImport("cellcore.dll", EntryPoint = "ConnMgrEstablishConnection")]
        public static extern int ConnMgrEstablishConnection(ref ConnectionInfo info, ref nint connection);

        /// <summary>
        /// The Sync variant waits up to timeout and reports a status, while ServiceMonitor instead
        /// uses ConnMgrEstablishConnection followed by ConnMgrConnectionStatus.
        /// </summary>
        [DllImport("cellcore.dll", EntryPoint = "ConnMgrEstablishConnectionSync")]
        public static extern int ConnMgrEstablishConnectionSync(ref ConnectionInfo info, ref nint connection, uint timeout, ref uint status);

        [DllImport("cellcore.dll", EntryPoint = "ConnMgrConnectionStatus")]
        public static extern int ConnMgrConnectionStatus(nint connection, ref uint status);

        [DllImport("cellcore.dll", EntryPoint = "ConnMgrReleaseConnection")]
        public static extern int ConnMgrReleaseConnection(nint connection, int cache);

        private CellConnection()
        {
        }

        public struct ConnectionInfo
        {
            /// <summary>
            /// Size must be set before the call; ServiceMonitor fills it with Marshal.SizeOf.
            /// </summary>
            public uint Size;
            public uint Params;
            public uint Flags;
            public uint Priority;
            public int Exclusive;
            public int Disabled;
            public Guid DestinationNetwork;
            /// <summary>
            /// These nint fields make the structure's size differ between 32-bit and 64-bit
            /// processes, and Marshal.SizeOf accounts for that.
            /// </summary>
            public nint WindowHandle;
            public uint Message;
            public nint LParam;
            public uint MaxCost;
            public uint MinReceiveBandwidth;
            public uint MaxConnectionLatency;
        }
    }
}
