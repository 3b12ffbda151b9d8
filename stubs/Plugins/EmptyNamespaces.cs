// Stand-in for the namespaces of outside libraries that some game files import without using anything from them.
// A namespace exists in a referenced assembly only if it holds a type, hence one placeholder class each.
namespace Vectrosity { internal static class Placeholder { } }
namespace PathologicalGames { internal static class Placeholder { } }
namespace Pathfinding { internal static class Placeholder { } }
namespace Photon { internal static class Placeholder { } }
namespace UnityStandardAssets.CrossPlatformInput { internal static class Placeholder { } }
namespace MadLevelManager { internal static class Placeholder { } }
namespace SimpleJSON { internal static class Placeholder { } }
namespace P31RestKit { internal static class Placeholder { } }
namespace Assets.SimpleAndroidNotifications { internal static class Placeholder { } }
namespace TenjinPlugin { internal static class Placeholder { } }
namespace BarebonesMOBA { internal static class Placeholder { } }
namespace BarebonesMOBA.FogOfWar { internal static class Placeholder { } }
