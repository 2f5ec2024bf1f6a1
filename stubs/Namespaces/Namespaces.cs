// Namespaces that the scripts import and nothing fills: each holds one internal marker type, so the
// `using` lines compile against this assembly.
namespace KnightzGambit { internal static class Namespace { } }
namespace Game.Common { internal static class Namespace { } }
namespace Products { internal static class Namespace { } }
namespace DefaultNamespace { internal static class Namespace { } }
namespace KZUI { internal static class Namespace { } }
