// Stand-in for namespaces of the phone that the project's files import but use nothing from:
// one empty internal type each, so that their `using` lines compile as written.
namespace System.Windows.Ink { internal static class ImportedNamespace { } }
namespace System.Windows.Media.Animation { internal static class ImportedNamespace { } }
namespace System.Windows.Media.Effects { internal static class ImportedNamespace { } }
namespace System.Windows.Documents { internal static class ImportedNamespace { } }
namespace System.Windows.Graphics { internal static class ImportedNamespace { } }
namespace Microsoft.Phone.Info { internal static class ImportedNamespace { } }
