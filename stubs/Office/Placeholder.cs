namespace Microsoft.Office.Interop.Excel { public interface Application {} public interface Worksheet {} public interface Range {} }
namespace Microsoft.Office.Interop.Word { public interface _Placeholder {} }
