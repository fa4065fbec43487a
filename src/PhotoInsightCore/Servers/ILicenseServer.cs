using System;

namespace PhotoInsightCore.Servers
{
    public interface ILicenseServer
    {
        event Action<LicenseMessage> LicenseChanged;

        void Start();
    }
}
