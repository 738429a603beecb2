// Stand-in for the card game's API (MegaCrit.Sts2.*): namespaces that EVREVEL's files import but
// take no member from. Each holds one empty internal class so that the import resolves.

namespace MegaCrit.Sts2.Core.Animation { internal static class ImportedNamespace; }
namespace MegaCrit.Sts2.Core.AssetManagement { internal static class ImportedNamespace; }
namespace MegaCrit.Sts2.Core.Assets { internal static class ImportedNamespace; }
namespace MegaCrit.Sts2.Core.Audio { internal static class ImportedNamespace; }
namespace MegaCrit.Sts2.Core.Audio.Debug { internal static class ImportedNamespace; }
namespace MegaCrit.Sts2.Core.Nodes.Audio { internal static class ImportedNamespace; }
namespace MegaCrit.Sts2.Core.Nodes.Vfx.Backgrounds { internal static class ImportedNamespace; }
namespace MegaCrit.Sts2.Core.Bindings.MegaSpine { internal static class ImportedNamespace; }
namespace MegaCrit.Sts2.Core.Nodes.Cards { internal static class ImportedNamespace; }
namespace MegaCrit.Sts2.Core.Nodes.Cards.Holders { internal static class ImportedNamespace; }
namespace MegaCrit.Sts2.Core.CommonUi { internal static class ImportedNamespace; }
namespace MegaCrit.Sts2.Core.Context { internal static class ImportedNamespace; }
namespace MegaCrit.Sts2.Core.Logging.DebugLogFilter { internal static class ImportedNamespace; }
namespace MegaCrit.Sts2.Core.DevConsole { internal static class ImportedNamespace; }
namespace MegaCrit.Sts2.Core.Timeline.Epochs { internal static class ImportedNamespace; }
namespace MegaCrit.Sts2.Core.Localization.Formatters { internal static class ImportedNamespace; }
namespace MegaCrit.Sts2.Core.Game { internal static class ImportedNamespace; }
namespace MegaCrit.Sts2.Core.GameActions { internal static class ImportedNamespace; }
namespace MegaCrit.Sts2.Core.Grid { internal static class ImportedNamespace; }
namespace MegaCrit.Sts2.Core.Highlight { internal static class ImportedNamespace; }
namespace MegaCrit.Sts2.Core.LocalizationExtensions { internal static class ImportedNamespace; }
namespace MegaCrit.Sts2.Core.Entities.Orbs { internal static class ImportedNamespace; }
namespace MegaCrit.Sts2.Core.Models.Orbs { internal static class ImportedNamespace; }
namespace MegaCrit.Sts2.Core.Platform { internal static class ImportedNamespace; }
namespace MegaCrit.Sts2.Core.Models.Potions { internal static class ImportedNamespace; }
namespace MegaCrit.Sts2.Core.Nodes.Rewards { internal static class ImportedNamespace; }
namespace MegaCrit.Sts2.Core.Entities.Rooms { internal static class ImportedNamespace; }
namespace MegaCrit.Sts2.Core.Nodes.Screens { internal static class ImportedNamespace; }
namespace MegaCrit.Sts2.Core.Nodes.Screens.Capstones { internal static class ImportedNamespace; }
namespace MegaCrit.Sts2.Core.Nodes.Screens.InspectScreens { internal static class ImportedNamespace; }
namespace MegaCrit.Sts2.Core.Nodes.Screens.ScreenContext { internal static class ImportedNamespace; }
namespace MegaCrit.Sts2.Core.Nodes.Screens.TreasureRoomRelic { internal static class ImportedNamespace; }
