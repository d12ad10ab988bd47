/*
 * Declares managed views of the Windows Firewall COM interfaces, holding only the members this
 * program calls. TypeIdentifier with the type-library GUID lets these local declarations stand in
 * as equivalent interop types. The interfaces are IDispatch-based, so each call is routed by its
 * DispId, not by member order. Objects made from HNetCfg.FwPolicy2 and HNetCfg.FWRule are cast to
 * these interfaces.
 */
namespace NetFwTypeLib
{
    using System;
    using System.Runtime.InteropServices;
    using System.Security;
    using System.Runtime.Versioning;

    /// <summary>
    /// The members have no explicit values, so BLOCK is 0, ALLOW is 1 and MAX is 2; AddRule sends
    /// ALLOW.
    /// </summary>
    [TypeIdentifier("58fbcf7c-e7a9-467c-80b3-fc65e8fcca08", "NetFwTypeLib.NET_FW_ACTION_")]
    public enum NET_FW_ACTION_
    {
        NET_FW_ACTION_BLOCK,
        NET_FW_ACTION_ALLOW,
        NET_FW_ACTION_MAX
    }

    [TypeIdentifier("58fbcf7c-e7a9-467c-80b3-fc65e8fcca08", "NetFwTypeLib.NET_FW_RULE_DIRECTION_")]
    public enum NET_FW_RULE_DIRECTION_
    {
        /// <summary>
        /// AddRule sets NET_FW_RULE_DIR_IN, value 1, to make the rule apply to inbound traffic.
        /// </summary>
        NET_FW_RULE_DIR_IN = 1,
        NET_FW_RULE_DIR_OUT = 2,
        NET_FW_RULE_DIR_MAX = 3
    }

    [ComImport, Guid("98325047-C671-4174-8D81-DEFCD3F03186"), TypeIdentifier]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface INetFwPolicy2
    {
        /// <summary>
        /// Rules is the only member declared on the policy. Its DispId 7 must match the type
        /// library, or the property call fails at run time.
        /// </summary>
        [DispId(7)]
        INetFwRules Rules { [return: MarshalAs(UnmanagedType.Interface)] [DispId(7)] get; }
    }


    [ComImport, TypeIdentifier, Guid("AF230D27-BABA-4E42-ACED-F524F22CFCE2")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface INetFwRule
    {
        /// <summary>
        /// DispIds skip numbers because only the used properties are declared. Each must keep its
        /// type-library number; for example, Action is 0x12, which is 18.
        /// </summary>
        [DispId(1)]
        string Name { [return: MarshalAs(UnmanagedType.BStr)] [DispId(1)] get; [param: In, MarshalAs(UnmanagedType.BStr)] [DispId(1)] set; }
        [DispId(2)]
        string Description { [return: MarshalAs(UnmanagedType.BStr)] [DispId(2)] get; [param: In, MarshalAs(UnmanagedType.BStr)] [DispId(2)] set; }
        [DispId(3)]
        string ApplicationName { [return: MarshalAs(UnmanagedType.BStr)] [DispId(3)] get; [param: In, MarshalAs(UnmanagedType.BStr)] [DispId(3)] set; }
        [DispId(5)]
        int Protocol { [DispId(5)] get; [DispId(5)] [param: In] set; }
        [DispId(11)]
        NET_FW_RULE_DIRECTION_ Direction { [DispId(11)] get; [DispId(11)] [param: In] set; }
        [DispId(13)]
        string InterfaceTypes { [return: MarshalAs(UnmanagedType.BStr)] [DispId(13)] get; [param: In, MarshalAs(UnmanagedType.BStr)] [DispId(13)] set; }
        [DispId(14)]
        bool Enabled { [DispId(14)] get; [DispId(14)] [param: In] set; }
        [DispId(15)]
        string Grouping { [return: MarshalAs(UnmanagedType.BStr)] [DispId(15)] get; [param: In, MarshalAs(UnmanagedType.BStr)] [DispId(15)] set; }
        [DispId(17)]
        bool EdgeTraversal { [DispId(17)] get; [DispId(17)] [param: In] set; }
        [DispId(0x12)]
        NET_FW_ACTION_ Action { [DispId(0x12)] get; [DispId(0x12)] [param: In] set; }
    }


    [ComImport, Guid("9C4C6277-5027-441E-AFAE-CA1F542DA009"), TypeIdentifier]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface INetFwRules : System.Collections.IEnumerable
    {
        /// <summary>
        /// AddRule uses Add and RemoveRule uses Remove, both by DispId, and neither returns a
        /// value.
        /// </summary>
        [DispId(2)]
        void Add([In, MarshalAs(UnmanagedType.Interface)] INetFwRule rule);

        [DispId(3)]
        void Remove([In, MarshalAs(UnmanagedType.BStr)] string Name);

        /// <summary>
        /// DispId -4 is the standard DISPID_NEWENUM. The custom marshaler wraps the returned COM
        /// enumerator as an IEnumerator, which is what lets IsExist use foreach over Rules.
        /// </summary>
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new System.Collections.IEnumerator GetEnumerator();
    }
}
