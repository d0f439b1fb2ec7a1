// Stand-in for the FlatRedBall engine (not available): namespaces the game only names in a using directive.
namespace FlatRedBall.Instructions { internal static class NamespaceMarker { } }
namespace FlatRedBall.Graphics.Animation { internal static class NamespaceMarker { } }
namespace FlatRedBall.Graphics.Particle { internal static class NamespaceMarker { } }
namespace FlatRedBall.Graphics.Model { internal static class NamespaceMarker { } }
namespace FlatRedBall.Graphics.Texture { internal static class NamespaceMarker { } }
namespace FlatRedBall.AI.Pathfinding { internal static class NamespaceMarker { } }
namespace FlatRedBall.Content.Particle { internal static class NamespaceMarker { } }
namespace FlatRedBall.Content.AI.Pathfinding { internal static class NamespaceMarker { } }
namespace FlatRedBall.Gui { internal static class NamespaceMarker { } }
namespace FlatRedBall.Net { internal static class NamespaceMarker { } }
namespace FlatRedBall.IO { internal static class NamespaceMarker { } }
namespace FlatRedBall.Utilities { internal static class NamespaceMarker { } }
namespace FlatRedBall.Entities { internal static class NamespaceMarker { } }
namespace FlatRedBall.Particle { internal static class NamespaceMarker { } }
namespace FlatRedBall.Screens { internal static class NamespaceMarker { } }
namespace EditorObjects { internal static class NamespaceMarker { } }
