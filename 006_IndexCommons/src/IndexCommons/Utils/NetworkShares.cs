/*
 * Finds Windows hosts and shared folders on the local network. Host names come from the WinNT
 * directory provider in GetNetworkHostNames and VisibleComputers, or from the Netapi32 server
 * enumeration in getNetworkComputers. GetAllShares lists one host's shares through the MPR WNet
 * enumeration functions. The private enums and structs mirror native Win32 constants and record
 * layouts so that results can be read from unmanaged buffers. Both methods that allocate native
 * memory release it in a finally block.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
namespace IndexCommons.Utils {
    public class NetworkShares {
        #region Private Vars

        private const Int32 NerrSuccess = 0;
        /// <summary>
        /// UInt32.MaxValue is the Win32 "maximum preferred length" value, which lets the API
        /// allocate a buffer as large as the result needs.
        /// </summary>
        private const UInt32 MaxPreferredLength = UInt32.MaxValue;

        #endregion

        #region Enums

        /// <summary>
        /// Status codes are offsets from NerrBase; for example, NerrDuplicateShare is 2100 + 18 =
        /// 2118.
        /// </summary>
        private enum NetError : uint {
            NerrSuccess = 0,
            NerrBase = 2100,
            NerrUnknownDevDir = (NerrBase + 16),
            NerrDuplicateShare = (NerrBase + 18),
            NerrBufTooSmall = (NerrBase + 23)
        }

        private enum ShareType : uint {
            StypeDisktree = 0,
            StypePrintq = 1,
            StypeDevice = 2,
            StypeIpc = 3,
            /// <summary>
            /// A high-bit flag combined with one of the base types above.
            /// </summary>
            StypeSpecial = 0x80000000,        // IPC$, ADMIN$
        }

        private enum ResourceScope : uint {
            ResourceConnected = 0x00000001,
            ResourceGlobalnet = 0x00000002,
            ResourceRemembered = 0x00000003,
            ResourceRecent = 0x00000004,
            ResourceContext = 0x00000005
        }

        private enum ResourceType : uint {
            ResourcetypeAny = 0x00000000,
            ResourcetypeDisk = 0x00000001,
            ResourcetypePrint = 0x00000002,
            ResourcetypeReserved = 0x00000008,
            ResourcetypeUnknown = 0xFFFFFFFF
        }

        private enum ResourceUsage : uint {
            ResourceusageConnectable = 0x00000001,
            ResourceusageContainer = 0x00000002,
            ResourceusageNolocaldevice = 0x00000004,
            ResourceusageSibling = 0x00000008,
            ResourceusageAttached = 0x00000010,
            /// <summary>
            /// Combines bits 0x1, 0x2 and 0x10, giving 0x13.
            /// </summary>
            ResourceusageAll = (ResourceusageConnectable | ResourceusageContainer | ResourceusageAttached),
            ResourceusageReserved = 0x80000000
        }

        private enum ResourceDisplaytype : uint {
            ResourcedisplaytypeGeneric = 0x00000000,
            ResourcedisplaytypeDomain = 0x00000001,
            ResourcedisplaytypeServer = 0x00000002,
            ResourcedisplaytypeShare = 0x00000003,
            ResourcedisplaytypeFile = 0x00000004,
            ResourcedisplaytypeGroup = 0x00000005,
            ResourcedisplaytypeNetwork = 0x00000006,
            ResourcedisplaytypeRoot = 0x00000007,
            ResourcedisplaytypeShareadmin = 0x00000008,
            ResourcedisplaytypeDirectory = 0x00000009,
            ResourcedisplaytypeTree = 0x0000000a,
            ResourcedisplaytypeNdscontainer = 0x0000000b
        }

        #endregion

        #region Structs

        /// <summary>
        /// Unicode layout of a level-1 share record as NetShareEnum returns it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct ShareInfo1 {
            public string shi1_netname;
            public uint shi1_type;
            public string shi1_remark;
            public ShareInfo1(string sharename, uint sharetype, string remark) {
                shi1_netname = sharename;
                shi1_type = sharetype;
                shi1_remark = remark;
            }
            public override string ToString() {
                return shi1_netname;
            }
        }

        /// <summary>
        /// Field order follows the Win32 NETRESOURCE layout. GetAllShares also uses its marshalled
        /// size as the step between records in the enumeration buffer.
        /// </summary>
        private struct NetResource {
            public ResourceScope dwScope;
            public ResourceType dwType;
            public ResourceDisplaytype dwDisplayType;
            public ResourceUsage dwUsage;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpLocalName;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpRemoteName;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpComment;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpProvider;
        }
        /// <summary>
        /// Level-100 server record: a platform id followed by a pointer to the server name, read by
        /// getNetworkComputers.
        /// </summary>
        public struct _SERVER_INFO_100 {
            internal int sv100_platform_id;
            [MarshalAs(UnmanagedType.LPWStr)]
            internal string sv100_name;
        }
        #endregion

        #region Imports
        [SuppressUnmanagedCodeSecurity]
        [DllImport("Netapi32", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int NetServerEnum([MarshalAs(UnmanagedType.LPWStr)] string ServerNane, int dwLevel, ref IntPtr pBuf, int dwPrefMaxLen, out int dwEntriesRead, out int dwTotalEntries, int dwServerType, string domain, out int dwResumeHandle);


        [DllImport("Netapi32.dll", SetLastError = true)]
        static extern uint NetApiBufferFree(IntPtr buffer);


        [DllImport("Netapi32.dll", CharSet = CharSet.Unicode)]
        private static extern uint NetShareEnum(
           string serverName,
            int level,
            ref IntPtr bufPtr,
            uint prefmaxlen,
            ref int entriesread,
            ref int totalentries,
            ref int resumeHandle);

        [DllImport("MPR.dll", CharSet = CharSet.Auto)]
        private static extern uint WNetEnumResource(
            IntPtr hEnum,
            ref int lpcCount,
            IntPtr lpBuffer,
            ref int lpBufferSize);

        [DllImport("MPR.dll", CharSet = CharSet.Auto)]
        private static extern uint WNetOpenEnum(
            ResourceScope dwScope,
            ResourceType dwType,
            ResourceUsage dwUsage,
            IntPtr lpNetResource,
            out IntPtr lphEnum);

        [DllImport("MPR.dll", CharSet = CharSet.Auto)]
        private static extern uint WNetCloseEnum(
            IntPtr hEnum);
        #endregion

        /// <summary>
        /// Walks two levels below the WinNT: root, first the domains or workgroups and then their
        /// members, and keeps only entries whose schema class is Computer.
        /// </summary>
        public static string[] GetNetworkHostNames() {
            using (var entry = new DirectoryEntry("WinNT:")) {
                return entry.Children.Cast<DirectoryEntry>().SelectMany(x => x.Children.Cast<DirectoryEntry>()).Where(c => c.SchemaClassName == "Computer").Select(c => c.Name).ToArray();
            }
        }
        public static IEnumerable<string> VisibleComputers( bool workgroupOnly = false) {
            System.Func<string, IEnumerable<DirectoryEntry>> getComputers = key => new DirectoryEntry($"WinNT:{key}").Children.Cast<DirectoryEntry>();
            System.Func<IEnumerable<DirectoryEntry>, IEnumerable<string>> computerNames = entries => entries.Where(c => c.SchemaClassName == "Computer").Select(c => c.Name);

            return (!workgroupOnly ? computerNames(getComputers(string.Empty).SelectMany(d => d.Children.Cast<DirectoryEntry>())) : computerNames(getComputers("//WORKGROUP"))).ToArray();
        }

        /// <summary>
        /// Returns null if any exception is thrown, and an empty list if NetServerEnum reports an
        /// error code.
        /// </summary>
        public static ArrayList getNetworkComputers() {
            const int NERR_Success = 0;
            ArrayList networkComputers = new ArrayList();
            int EntriesRead = 0;

            int SV_TYPE = 1073741824;

            IntPtr ptrData = IntPtr.Zero;

            IntPtr tPtr = IntPtr.Zero;

            int TotalEntries = 0;
            int Resume = 0;

            try {
                // ji is the distance between consecutive records in the buffer; on 64-bit it is 16
                // (4-byte int, 4 bytes padding, 8-byte pointer), so entry 2 starts 32 bytes in.
                int ji = System.Runtime.InteropServices.Marshal.SizeOf(typeof(_SERVER_INFO_100));

                Int32 error;
                _SERVER_INFO_100 TmpBuff;

                // Level 100 selects the _SERVER_INFO_100 layout. A length of -1 lets the API size
                // the buffer, which the finally block releases.
                error = NetServerEnum(null, 100, ref ptrData, -1, out EntriesRead, out TotalEntries, SV_TYPE, null, out Resume);

                if (error == NERR_Success) {
                    for (int W = 0; W < TotalEntries; W++) {
                        tPtr = IntPtr.Add(ptrData, W * ji);
                        TmpBuff = (_SERVER_INFO_100)Marshal.PtrToStructure(tPtr, typeof(_SERVER_INFO_100));

                        networkComputers.Add(TmpBuff.sv100_name);
                    }
                }
            }
            catch (Exception) {
                return null;

            }
            finally {
                // Runs on every path, including failure, passing whatever pointer NetServerEnum
                // left in ptrData.
                NetApiBufferFree(ptrData);
            }


            return networkComputers;
        }
        ///https://stackoverflow.com/questions/673740/how-should-i-scan-a-lan-for-shared-folders-in-c-sharp
        public static System.Collections.Generic.IEnumerable<string> GetAllShares(string computerName) {
            // This is an iterator, so nothing runs until the caller enumerates. The finally block
            // runs when iteration finishes or the enumerator is disposed early.
            IntPtr hEnum = IntPtr.Zero;
            IntPtr pResource = IntPtr.Zero;
            NetResource resource = new NetResource();
            // Passed by reference to WNetEnumResource, so the call may overwrite this value.
            int bufferSize = 163840;


            resource.dwType = ResourceType.ResourcetypeAny;
            resource.dwScope = ResourceScope.ResourceGlobalnet;


            resource.dwUsage = ResourceUsage.ResourceusageContainer;
            resource.lpRemoteName = computerName;
            // The NETRESOURCE naming the host is copied into unmanaged memory because WNetOpenEnum
            // takes a pointer to it.
            pResource = Marshal.AllocHGlobal(Marshal.SizeOf(resource));
            Marshal.StructureToPtr(resource, pResource, false);
            var pBuffer = IntPtr.Zero;
            try {

            // Opens an enumeration of the global network resources under the container described
            // by pResource, with a usage mask of zero.
            uint status = WNetOpenEnum(ResourceScope.ResourceGlobalnet, ResourceType.ResourcetypeAny, 0, pResource, out hEnum);

            // If the open fails, the sequence is simply empty.
            if (status != 0)
                yield break;

            // -1 asks WNetEnumResource for as many entries as fit in the buffer.
            int numberOfEntries = -1;
            pBuffer = Marshal.AllocHGlobal(bufferSize);

            // WNetEnumResource is called only once, so only entries returned in this first batch
            // are yielded.
            status = WNetEnumResource(hEnum, ref numberOfEntries, pBuffer, ref bufferSize);
            if (status == 0 && numberOfEntries > 0) {
                IntPtr p = pBuffer;
                for (int i = 0; i < numberOfEntries; i++, p += Marshal.SizeOf(resource)) {
                    resource = (NetResource)Marshal.PtrToStructure(p, typeof(NetResource));
                    var path = resource.lpRemoteName;
                    // Keeps only the text after the last backslash; for example, \\host\docs
                    // becomes docs.
                    var lastPathDivider = path.LastIndexOf("\\");
                    if (lastPathDivider != -1)
                        path = path.Substring(lastPathDivider + 1);
                    yield return path;
                }
            }
            } finally {
                if (pBuffer != IntPtr.Zero)
                    Marshal.FreeHGlobal(pBuffer);
                if (hEnum != IntPtr.Zero)
                    WNetCloseEnum(hEnum);
                // DestroyStructure releases the strings that StructureToPtr allocated, before the
                // block itself is freed.
                Marshal.DestroyStructure(pResource, typeof(NetResource));
                Marshal.FreeHGlobal(pResource);
            }
        }
    }
}
