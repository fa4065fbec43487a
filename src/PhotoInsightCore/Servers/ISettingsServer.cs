using System;

namespace PhotoInsightCore.Servers
{
    public interface ISettingsServer
    {
        event Action<Settings> DatabaseSettingsChanged;

        void Start();

        void Stop();

        void ResetSettings();
    }
}
