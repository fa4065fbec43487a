// Stand-in for Microsoft.WindowsAPICodePack.ApplicationServices, Windows application recovery,
// which no registry serves and only Windows provides. Plain: no recovery happens here, so nothing
// calls the callback.
namespace Microsoft.WindowsAPICodePack.ApplicationServices
{
    public delegate int RecoveryCallback(object state);

    public class RecoveryData
    {
        public RecoveryData(RecoveryCallback callback, object state)
        {
        }
    }

    public class RecoverySettings
    {
        public RecoverySettings(RecoveryData data, uint pingInterval)
        {
        }
    }

    public static class ApplicationRestartRecoveryManager
    {
        public static void RegisterForApplicationRecovery(RecoverySettings settings)
        {
        }

        /// <summary>False: nobody cancelled the recovery.</summary>
        public static bool ApplicationRecoveryInProgress()
        {
            return false;
        }

        public static void ApplicationRecoveryFinished(bool success)
        {
        }
    }
}
