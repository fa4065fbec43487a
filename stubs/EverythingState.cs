// Stand-in for EverythingNet.Core, the wrapper of the Everything search program, which no
// registry serves. It holds only the member that the service sets.
namespace EverythingNet.Core
{
    public static class EverythingState
    {
        public static string DateFormatOverride { get; set; }
    }
}
