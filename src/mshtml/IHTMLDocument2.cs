/*
 * COM interop declaration that is matched to the IHTMLDocument2 interface by its GUID through
 * TypeIdentifier. Only queryCommandEnabled is declared, at its fixed dispatch id.
 */
namespace mshtml
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, Guid("332C4425-26CB-11D0-B483-00C04FD90119"), TypeIdentifier]
    public interface IHTMLDocument2 : IHTMLDocument
    {
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x43c)]
        bool queryCommandEnabled([In, MarshalAs(UnmanagedType.BStr)] string cmdID);
    }
}
