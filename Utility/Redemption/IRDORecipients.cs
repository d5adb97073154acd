/*
 * Describes a recipient collection for COM interop: a count, AddEx, Clear and an enumerator. AddEx
 * takes a display name plus optional address, address type and recipient type as VARIANTs. The
 * enumerator uses new-enum ID -4 and a marshaler, so foreach yields recipients.
 */
using System.Collections;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Redemption
{
  [ComImport]
  [TypeIdentifier]
  [DefaultMember("_Item")]
  [Guid("F17B2E04-2E64-4A50-86A3-BEC908D58097")]
  public interface IRDORecipients : IEnumerable
  {
    int Count
    {
      [DispId(80)]
      get;
    }

    [DispId(-4)]
    [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
    new IEnumerator GetEnumerator();

    [DispId(3)]
    [return: MarshalAs(UnmanagedType.Interface)]
    RDORecipient AddEx([In][MarshalAs(UnmanagedType.BStr)] string Name, [In][Optional][MarshalAs(UnmanagedType.Struct)] object Address, [In][Optional][MarshalAs(UnmanagedType.Struct)] object AddressType, [In][Optional][MarshalAs(UnmanagedType.Struct)] object Type);

    [DispId(6)]
    void Clear();
  }
}
