/*
 * Describes an item collection for COM interop: a count, Add with an optional VARIANT item type, a
 * Find that takes a filter string and an enumerator. The enumerator uses the standard new-enum
 * dispatch ID -4 and a marshaler that turns IEnumVARIANT into IEnumerator, so foreach works.
 */
using System.Collections;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Redemption
{
  [ComImport]
  [DefaultMember("_Item")]
  [TypeIdentifier]
  [Guid("F8408EB8-6B65-4704-810C-29795E67C0DD")]
  public interface IRDOItems : IEnumerable
  {
    int Count
    {
      [DispId(1)]
      get;
    }

    [DispId(4)]
    [return: MarshalAs(UnmanagedType.Interface)]
    RDOMail Add([In][Optional][MarshalAs(UnmanagedType.Struct)] object Type);

    [DispId(-4)]
    [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
    new IEnumerator GetEnumerator();

    [DispId(1610743822)]
    [return: MarshalAs(UnmanagedType.Interface)]
    RDOMail Find([In][MarshalAs(UnmanagedType.BStr)] string Filter);
  }
}
