/*
 * Asks Windows whether a file carries an embedded Authenticode signature that chains to a trusted
 * root, showing no UI and skipping revocation checks. VerifyEmbeddedSignature copies a file-info
 * block into unmanaged memory, points a WinTrustData at it and calls WinVerifyTrust. A finally
 * block then frees the block and its copied path.
 */
namespace Garletor.Core.FileCheck.Security
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Checks a file's Authenticode signature through wintrust.dll's WinVerifyTrust.
    /// </summary>
    internal static class WinTrust
    {
        /// <summary>
        /// WINTRUST_ACTION_GENERIC_VERIFY_V2: verify a file's signature up to a trusted root.
        /// </summary>
        private static readonly Guid GenericVerifyV2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

        /// <summary>
        /// WTD_UI_NONE: no dialog is shown, so the window handle may be zero.
        /// </summary>
        private const uint UiNone = 2;
        /// <summary>
        /// WTD_REVOKE_NONE: certificate revocation is not looked up.
        /// </summary>
        private const uint RevokeNone = 0;
        /// <summary>
        /// WTD_CHOICE_FILE: FileInfo points to a WINTRUST_FILE_INFO block.
        /// </summary>
        private const uint ChoiceFile = 1;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WinTrustFileInfo
        {
            public uint StructSize;
            public string FilePath;
            public IntPtr File;
            public IntPtr KnownSubject;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct WinTrustData
        {
            public uint StructSize;
            public IntPtr PolicyCallbackData;
            public IntPtr SipClientData;
            public uint UiChoice;
            public uint RevocationChecks;
            public uint UnionChoice;
            public IntPtr FileInfo;
            /// <summary>
            /// Left at zero, WTD_STATEACTION_IGNORE, so no state is kept and no closing call
            /// follows.
            /// </summary>
            public uint StateAction;
            public IntPtr StateData;
            public IntPtr UrlReference;
            public uint ProviderFlags;
            public uint UiContext;
        }

        [DllImport("wintrust.dll", ExactSpelling = true, CharSet = CharSet.Unicode)]
        private static extern uint WinVerifyTrust(IntPtr window, ref Guid action, ref WinTrustData data);

        /// <summary>
        /// Verifies the signature embedded in a file.
        /// </summary>
        /// <param name="fileName">Full path of the file.</param>
        /// <returns><c>True</c> if the file is signed and its signature is trusted; otherwise false.</returns>
        public static bool VerifyEmbeddedSignature(string fileName)
        {
            var fileInfo = new WinTrustFileInfo { FilePath = fileName };
            // Marshal.SizeOf gives the unmanaged size, counting FilePath as a pointer;
            // WinVerifyTrust reads StructSize to know the layout.
            fileInfo.StructSize = (uint)Marshal.SizeOf(fileInfo);
            var fileInfoPointer = Marshal.AllocHGlobal((int)fileInfo.StructSize);
            try
            {
                // Passing false frees nothing first, because the fresh block holds no data; this
                // call also copies the path into native memory.
                Marshal.StructureToPtr(fileInfo, fileInfoPointer, false);
                var data = new WinTrustData
                {
                    UiChoice = UiNone,
                    RevocationChecks = RevokeNone,
                    UnionChoice = ChoiceFile,
                    FileInfo = fileInfoPointer
                };
                data.StructSize = (uint)Marshal.SizeOf(data);
                // A static readonly field cannot be passed by ref, so the Guid is copied to a
                // local first.
                var action = GenericVerifyV2;
                // Only zero, ERROR_SUCCESS, counts as trusted; any error code, such as the one for
                // an unsigned file, gives false.
                return WinVerifyTrust(IntPtr.Zero, ref action, ref data) == 0;
            }
            finally
            {
                // DestroyStructure frees the native path copy and must read the block before
                // FreeHGlobal releases it.
                Marshal.DestroyStructure(fileInfoPointer, typeof(WinTrustFileInfo));
                Marshal.FreeHGlobal(fileInfoPointer);
            }
        }
    }
}
