// Replacement for STS2RitsuLib: namespaces that EVREVEL's files import but take no member from.
// Each holds one empty internal class so that the import resolves.

namespace STS2RitsuLib.Assets { internal static class ImportedNamespace; }
namespace STS2RitsuLib.Cards { internal static class ImportedNamespace; }
namespace STS2RitsuLib.Cards.Hidden { internal static class ImportedNamespace; }
namespace STS2RitsuLib.Cards.Keywords { internal static class ImportedNamespace; }
namespace STS2RitsuLib.Commands { internal static class ImportedNamespace; }
namespace STS2RitsuLib.Common { internal static class ImportedNamespace; }
namespace STS2RitsuLib.Data { internal static class ImportedNamespace; }
namespace STS2RitsuLib.Events.Behavior { internal static class ImportedNamespace; }
namespace STS2RitsuLib.Localization.Helpers { internal static class ImportedNamespace; }
namespace STS2RitsuLib.Models { internal static class ImportedNamespace; }
namespace STS2RitsuLib.Patching { internal static class ImportedNamespace; }
namespace STS2RitsuLib.Scaffolding.Audio { internal static class ImportedNamespace; }
namespace STS2RitsuLib.Scaffolding.Characters.Visuals.Definition { internal static class ImportedNamespace; }
namespace STS2RitsuLib.Scaffolding.Economy { internal static class ImportedNamespace; }
namespace STS2RitsuLib.Scaffolding.Godot.Nodes { internal static class ImportedNamespace; }
namespace STS2RitsuLib.Scaffolding.Models.Assets { internal static class ImportedNamespace; }
namespace STS2RitsuLib.Scaffolding.Models.Stats { internal static class ImportedNamespace; }
namespace STS2RitsuLib.Scaffolding.Visuals.Definition { internal static class ImportedNamespace; }
namespace STS2RitsuLib.Settings.Pipeline.TypeResolvers.Registries { internal static class ImportedNamespace; }
