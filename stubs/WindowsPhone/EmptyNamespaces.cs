// Stand-in for namespaces of Silverlight that the project's files import but use nothing from
// (PLATFORM.md): one empty internal type each, so the `using` lines compile as written.
namespace System.Windows.Ink { internal static class NamespaceMarker { } }
namespace System.Windows.Media.Animation { internal static class NamespaceMarker { } }
namespace System.Windows.Documents { internal static class NamespaceMarker { } }
namespace System.Windows.Interop { internal static class NamespaceMarker { } }
namespace System.Windows.Controls.Primitives { internal static class NamespaceMarker { } }
