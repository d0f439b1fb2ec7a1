// Stand-in for XNA's Microsoft.Xna.Framework.Net (Xbox Live networking, not available): only the namespace,
// which the game names in usings.
namespace Microsoft.Xna.Framework.Net
{
    internal static class NamespaceMarker
    {
    }
}
