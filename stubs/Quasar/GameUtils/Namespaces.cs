// Stand-in for the Quasar engine (not served): Quasar.GameUtils namespaces that callers name in using directives but
// that host no type they use (a namespace only exists with a type in it).
namespace Quasar.GameUtils.AbstractedScenes { internal static class NamespaceMarker { } }
namespace Quasar.GameUtils.Animations { internal static class NamespaceMarker { } }
namespace Quasar.GameUtils.Display { internal static class NamespaceMarker { } }
namespace Quasar.GameUtils.Extensions { internal static class NamespaceMarker { } }
namespace Quasar.GameUtils.GUI { internal static class NamespaceMarker { } }
namespace Quasar.GameUtils.Game.Highscore { internal static class NamespaceMarker { } }
namespace Quasar.GameUtils.Graphics { internal static class NamespaceMarker { } }
namespace Quasar.GameUtils.Hiscores { internal static class NamespaceMarker { } }
namespace Quasar.GameUtils.Input { internal static class NamespaceMarker { } }
namespace Quasar.GameUtils.InputDisplay { internal static class NamespaceMarker { } }
namespace Quasar.GameUtils.Logic.Stage { internal static class NamespaceMarker { } }
namespace Quasar.GameUtils.Menu.GUI { internal static class NamespaceMarker { } }
namespace Quasar.GameUtils.Menus { internal static class NamespaceMarker { } }
namespace Quasar.GameUtils.Meshes { internal static class NamespaceMarker { } }
namespace Quasar.GameUtils.Network.LevelStreaming.Static { internal static class NamespaceMarker { } }
namespace Quasar.GameUtils.Player.Achievements { internal static class NamespaceMarker { } }
namespace Quasar.GameUtils.Player.GameInfo { internal static class NamespaceMarker { } }
namespace Quasar.GameUtils.Player.Local { internal static class NamespaceMarker { } }
namespace Quasar.GameUtils.Prefab { internal static class NamespaceMarker { } }
namespace Quasar.GameUtils.Render { internal static class NamespaceMarker { } }
namespace Quasar.GameUtils.Shared.Player { internal static class NamespaceMarker { } }
namespace Quasar.GameUtils.SoundElements { internal static class NamespaceMarker { } }
namespace Quasar.GameUtils.Templates.Eagle.System { internal static class NamespaceMarker { } }
namespace Quasar.GameUtils.XBLIG.Graphics { internal static class NamespaceMarker { } }
namespace Quasar.GameUtils.XLive.Achievements { internal static class NamespaceMarker { } }
namespace Quasar.GameUtils.XLive.Util { internal static class NamespaceMarker { } }
