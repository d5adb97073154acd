/*
 * Describes a folder collection for COM interop: a count, Add by name with an optional VARIANT
 * type, a VARIANT-indexed accessor and an enumerator. Dispatch ID -4 is the standard COM new-enum
 * ID. The custom marshaler wraps the returned IEnumVARIANT as a .NET IEnumerator, so foreach works
 * over the folders.
 */
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Redemption
{
  [ComImport]
  [TypeIdentifier]
  [Guid("E7707B13-1256-4BB0-A1AB-A59F1B6EEF9C")]
  public interface IRDOFolders : IEnumerable
  {
    int Count
    {
      [DispId(1)]
      get;
    }

    [DispId(4)]
    [return: MarshalAs(UnmanagedType.Interface)]
    RDOFolder Add([In][MarshalAs(UnmanagedType.BStr)] string Name, [In][Optional][MarshalAs(UnmanagedType.Struct)] object Type);

    [IndexerName("_Item")]
    RDOFolder this[[In][MarshalAs(UnmanagedType.Struct)] object Index]
    {
      [DispId(0)]
      [return: MarshalAs(UnmanagedType.Interface)]
      get;
    }

    [DispId(-4)]
    [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
    new IEnumerator GetEnumerator();
  }
}
