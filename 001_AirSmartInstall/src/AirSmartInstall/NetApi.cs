/*
 * Wraps the Windows network-management calls used by setup. It creates and deletes a local
 * account, and it publishes and removes a disk share named NETWORK_SHARE_NAME over the
 * LOCAL_FILE_DOWNLOAD folder in Documents. It also connects to that share on another machine by
 * IP, and adds or removes an inheritable ACL entry on a directory. Every Net* call passes a null
 * server name, so it acts on the local machine. The structs and enums mirror the native layouts
 * that the P/Invoke signatures marshal. The constants at the end supply the share, account and
 * folder names that MainWindow also relies on.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;

namespace AirSmartInstall
{
    class NetApi
    {
        #region DLL Imports
        /// <summary>
        /// Level 502 tells the call to read the buffer as SHARE_INFO_502. A nonzero return means
        /// failure, and parm_err can identify a rejected member.
        /// </summary>
        [DllImport("Netapi32.dll")]
        private static extern uint NetShareAdd([MarshalAs(UnmanagedType.LPWStr)] string strServer, int dwLevel, ref SHARE_INFO_502 buf, out uint parm_err);

        [DllImport("netapi32.dll", SetLastError = true)]
        static extern uint NetShareDel([MarshalAs(UnmanagedType.LPWStr)] string strServer, [MarshalAs(UnmanagedType.LPWStr)] String strNetName, int reserved);

  
        [DllImport("mpr.dll")]
        static extern int WNetAddConnection2(NetResource netResource, string password, string username, int flags);

        /// <summary>
        /// CharSet.Unicode makes the strings in USE_INFO_2 marshal as wide-character pointers,
        /// which matches this entry point.
        /// </summary>
        [DllImport("Netapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern uint NetUseAdd([MarshalAs(UnmanagedType.LPWStr)]string UncServerName, uint Level, ref USE_INFO_2 Buf, out uint ParmError);


        [DllImport("netapi32", CharSet = CharSet.Auto, SetLastError = true)]

        static extern uint NetUseDel(string UncServerName,string UseName, uint ForceCond);

        [DllImport("Netapi32.dll")]
        static extern int NetUserAdd([MarshalAs(UnmanagedType.LPWStr)] string servername, int level, ref USER_INFO_1 buf, int parm_err);

        [DllImport("Netapi32.dll")]
        static extern int NetUserDel([MarshalAs(UnmanagedType.LPWStr)] string servername, [MarshalAs(UnmanagedType.LPWStr)] string username);
        #endregion;

        #region Function Calls
        public static void NetApi_NetUseAdd(string IP)
        {
            string remoteserver = @"\\" + IP + @"\" + NetApi.NETWORK_SHARE_NAME;

            USE_INFO_2 uinfo = new USE_INFO_2();

            uinfo.ui2_local = "";
            uinfo.ui2_remote = remoteserver;
            uinfo.ui2_password = NetApi.BACKWARD_PASSWORD;
            uinfo.ui2_asg_type = 0;
            uinfo.ui2_username = NetApi.BACKWARD_USER;
            uinfo.ui2_domainname = null;
            uint paramError;

            // Level 2 matches USE_INFO_2. Return values 0 and 1219 both pass silently, and any
            // other code shows a message box; no value is returned to the caller.
            switch (NetUseAdd(null, 2, ref uinfo, out paramError))
            {
                case 0:
                    break;
                case 1219:
                    break;
                default:
                    MessageBox.Show("Error Adding User", "", MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
            }
        }

        private void NetApi_NetUseDel(string IP)
        {
            string remoteserver = @"\\" + IP + @"\" + NetApi.NETWORK_SHARE_NAME;

            uint e = NetUseDel(null, remoteserver, USE__FORCE);
            if (e != 0)
            {
                MessageBox.Show("Error Delete Use " + e.ToString(), "", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }

        public static void NetApi_NetShareAdd()
        {
            // The Documents path is rebuilt exactly as MainWindow builds it, so the share points
            // at the folder that was created and given the ACL.
            string lpszNetName = NetApi.NETWORK_SHARE_NAME;
            string lpszRemark = "This is a airfile share";

            string downloadFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            downloadFolder += @"\" + NetApi.LOCAL_FILE_DOWNLOAD;

            SHARE_INFO_502 si502 = new SHARE_INFO_502();
            si502.shi502_netname = lpszNetName;
            si502.shi502_type = SHARE_TYPE.STYPE_DISKTREE;
            si502.shi502_remark = lpszRemark;
            si502.shi502_permissions = 0;
            // shi502_max_uses is set to -1, and shi502_security_descriptor to IntPtr.Zero, so no
            // share-level security descriptor is supplied here.
            si502.shi502_max_uses = -1;   //unlimited number of users
            si502.shi502_current_uses = 0;
            si502.shi502_path = downloadFolder;
            si502.shi502_passwd = null;
            si502.shi502_reserved = 0;
            si502.shi502_security_descriptor = IntPtr.Zero;

            uint parm_err = 0;

            // Adding a name that is already shared fails with a nonzero code, which is why
            // MainWindow calls NetApi_NetShareDel first.
            if (NetShareAdd(null, 502, ref si502, out parm_err) != 0)
            {
                MessageBox.Show("Error Adding Share", "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public static void NetApi_NetShareDel()
        {
            // The result is ignored, so deleting a share that is not present has no visible
            // effect.
            NetShareDel(null, NetApi.NETWORK_SHARE_NAME, 0);
        }

        // False when the account is neither made nor there from an earlier setup.
        public static bool NetApi_NetUserAdd()
        {
            // Level 1 means USER_INFO_1. Fields not set here, such as usri1_flags and
            // usri1_password_age, stay 0.
            USER_INFO_1 u1 = new USER_INFO_1();
            u1.usri1_name = NetApi.LOCAL_USER;
            u1.usri1_password = NetApi.BACKWARD_PASSWORD;
            u1.usri1_priv = 1;
            u1.usri1_home_dir = null;
            u1.comment = "My First User Made through C#";
            u1.usri1_script_path = null;
            int e = NetUserAdd(null, 1, ref u1, 0);
            // NERR_UserExists (2100 + 124 = 2224) counts as success, so a repeated setup keeps the
            // existing account. That account's password is left unchanged, because the add does
            // nothing when the name exists.
            if (e != 0 && e != (int)NetError.NERR_UserExists)
            {
                MessageBox.Show("Error Adding User " + e.ToString(), "", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            return true;
        }

        public static void NetApi_NetUserDel()
        {
            // The result is ignored, so deleting an account that is absent just fails silently.
            NetUserDel(null, NetApi.LOCAL_USER);
        }

        /// <summary>
        /// Reads the directory's current ACL and appends an entry for Account with ContainerInherit
        /// and ObjectInherit, so files and subfolders inherit it. It then writes the whole ACL
        /// back. Exceptions from reading or writing the ACL are not caught here, and MainWindow
        /// does not catch them either.
        /// </summary>
        public static void AddDirectorySecurity(string FileName, string Account, System.Security.AccessControl.FileSystemRights Rights, System.Security.AccessControl.AccessControlType ControlType)
        {
            // Create a new DirectoryInfo object.
            System.IO.DirectoryInfo dInfo = new System.IO.DirectoryInfo(FileName);

            // Get a DirectorySecurity object that represents the 
            // current security settings.
            System.Security.AccessControl.DirectorySecurity dSecurity = dInfo.GetAccessControl();

            // Add the FileSystemAccessRule to the security settings. 
            dSecurity.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule(Account,
                                                                                            Rights,
                                                                                            System.Security.AccessControl.InheritanceFlags.ContainerInherit | System.Security.AccessControl.InheritanceFlags.ObjectInherit,
                                                                                            System.Security.AccessControl.PropagationFlags.None,
                                                                                            ControlType));

            // Set the new access settings.
            dInfo.SetAccessControl(dSecurity);

        }


        // Remove
        public static void RemoveDirectorySecurity(string FileName, string Account, System.Security.AccessControl.FileSystemRights Rights, System.Security.AccessControl.AccessControlType ControlType)
        {

            // Create a new DirectoryInfo object.
            System.IO.DirectoryInfo dInfo = new System.IO.DirectoryInfo(FileName);

            // Get a DirectorySecurity object that represents the 
            // current security settings.
            System.Security.AccessControl.DirectorySecurity dSecurity = dInfo.GetAccessControl();

            // Remove the FileSystemAccessRule from the security settings. 
            dSecurity.RemoveAccessRule(new System.Security.AccessControl.FileSystemAccessRule(Account,
                                                                                            Rights,
                                                                                            System.Security.AccessControl.InheritanceFlags.ContainerInherit | System.Security.AccessControl.InheritanceFlags.ObjectInherit,
                                                                                            System.Security.AccessControl.PropagationFlags.None,
                                                                                            ControlType));

            // Set the new access settings.
            dInfo.SetAccessControl(dSecurity);

        }
        #endregion;

        #region Struct
        [StructLayout(LayoutKind.Sequential)]
        private class NetResource
        {
            public ResourceScope dwScope;
            public ResourceType dwType;
            public ResourceDisplayType dwDisplayType;
            public ResourceUsage Usage;
            public string lpLocalName;
            public string lpRemoteName;
            public string lpComment;
            public string lpProvider;
        }


        /// <summary>
        /// Field order and types must match the native USER_INFO_1 layout exactly. CharSet.Unicode
        /// marshals each string as a wide-character pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct USER_INFO_1
        {
            public string usri1_name;
            public string usri1_password;
            public int usri1_password_age;
            public int usri1_priv;
            public string usri1_home_dir;
            public string comment;
            public int usri1_flags;
            public string usri1_script_path;
        }

        /// <summary>
        /// The struct sets no CharSet, so each string member carries its own LPWStr marshaling to
        /// match the wide-character level-502 layout.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct SHARE_INFO_502
        {
            [MarshalAs(UnmanagedType.LPWStr)]
            public string shi502_netname;
            public SHARE_TYPE shi502_type;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string shi502_remark;
            public int shi502_permissions;
            public int shi502_max_uses;
            public int shi502_current_uses;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string shi502_path;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string shi502_passwd;
            public Int32 shi502_reserved;
            public IntPtr shi502_security_descriptor;
        }


        /// <summary>
        /// Member order must match the native USE_INFO_2. Status, refcount and usecount are only
        /// filled by the system, so NetApi_NetUseAdd leaves them 0.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct USE_INFO_2
        {
            internal string ui2_local;
            internal string ui2_remote;
            internal string ui2_password;
            internal uint ui2_status;
            internal uint ui2_asg_type;
            internal uint ui2_refcount;
            internal uint ui2_usecount;
            internal string ui2_username;
            internal string ui2_domainname;
        } 
        #endregion;

        #region Enum
        /// <summary>
        /// Codes are offsets from NERR_BASE 2100; for example, NERR_DuplicateShare is 2118. Only
        /// NERR_UserExists is compared against in this class.
        /// </summary>
        private enum NetError : uint
        {
            NERR_Success = 0,
            NERR_BASE = 2100,
            NERR_UnknownDevDir = (NERR_BASE + 16),
            NERR_DuplicateShare = (NERR_BASE + 18),
            NERR_UserExists = (NERR_BASE + 124),
            NERR_BufTooSmall = (NERR_BASE + 23)
        }

        private enum SHARE_TYPE : uint
        {
            /// <summary>
            /// NetApi_NetShareAdd uses STYPE_DISKTREE, value 0, to publish an ordinary disk folder.
            /// </summary>
            STYPE_DISKTREE = 0,
            STYPE_PRINTQ = 1,
            STYPE_DEVICE = 2,    /* communication device */
            STYPE_IPC = 3,
            STYPE_TEMPORARY = 0x40000000,
            STYPE_SPECIAL = 0x80000000,
        }

        public enum ResourceType : int
        {
            Any = 0,
            Disk = 1,
            Print = 2,
            Reserved = 8,
        }
        private enum ResourceScope : int
        {
            Connected = 1,
            GlobalNet,
            Remembered,
            Recent,
            Context
        };

        private enum ResourceDisplayType : int
        {
            Generic = 0x0,
            Domain = 0x01,
            Server = 0x02,
            Share = 0x03,
            File = 0x04,
            Group = 0x05,
            Network = 0x06,
            Root = 0x07,
            ShareAdmin = 0x08,
            Directory = 0x09,
            Tree = 0x0a,
            NDSContainer = 0x0b
        }

        private enum ResourceUsage : uint
        {

            Connectable = 0x00000001,
            Container = 0x00000002,
            NoLocalDevice = 0x00000004,
            Sibling = 0x00000008,
            Attached = 0x00000010,
            All = (Connectable | Container | Attached),
            Reserved = 0x80000000,
        } 
        #endregion;


        #region Const
        /// <summary>
        /// The same share name is published by NetApi_NetShareAdd and targeted remotely by
        /// NetApi_NetUseAdd. LOCAL_USER and BACKWARD_USER hold the same name, so the account made
        /// locally is the one used when connecting to another machine.
        /// </summary>
        public const string NETWORK_SHARE_NAME = "AirFileShare";
        public const string LOCAL_USER = "AirSmart";
        public const string BACKWARD_USER = "AirSmart";
        /// <summary>
        /// Serves both as the password of the local account and as the credential for remote
        /// connections, so both ends must use the same value.
        /// </summary>
        public const string BACKWARD_PASSWORD = "PLACEHOLDER_PASSWORD";

        // File to download into\
        // http://stackoverflow.com/questions/2581782/get-my-documents-folder-name-from-c-programmatically-user-change-independent
        public const string LOCAL_FILE_DOWNLOAD = "AirFileDownloads";

        const uint USE__FORCE = 1;
        const uint USE_LOTS_OF_FORCE = 2;
        #endregion;
    }
}
