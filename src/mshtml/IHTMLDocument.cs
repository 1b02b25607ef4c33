namespace mshtml
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// COM import of the base browser document interface that IHTMLDocument2 derives from; none
    /// of its members are called.
    /// </summary>
    [ComImport, Guid("626FC520-A41E-11CF-A731-00A0C9082637"), TypeIdentifier]
    public interface IHTMLDocument
    {
    }
}
