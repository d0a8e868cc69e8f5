// Stand-in for namespaces the game names only in `using` lines; C# needs a type in a namespace for it to exist.
namespace GoogleMobileAds.Api
{
    internal static class NamespaceMarker { }
}

namespace Com.ForbiddenByte.OSA.DataHelpers
{
    internal static class NamespaceMarker { }
}

namespace Com.ForbiddenByte.OSA.CoreSystem
{
    internal static class NamespaceMarker { }
}

namespace com.ootii.Messages
{
    internal static class NamespaceMarker { }
}

namespace GameServices
{
    internal static class NamespaceMarker { }
}

namespace GOIG
{
    internal static class NamespaceMarker { }
}

namespace CodeStage.AntiCheat.Utils
{
    internal static class NamespaceMarker { }
}
