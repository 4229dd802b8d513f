using System;
using Melbetix.SuperLucky.UserManagement;

namespace Melbetix.SuperLucky.DownloadableContent
{
    // A DLC package the platform store knows, and whether the user holds its licence.
    public interface IDownloadableContentPackage
    {
        DownloadableContentStateManager.DlcPackageId DlcId { get; }
        bool IsLicensed { get; }
    }

    // The platform's DLC service: finds the packages (sending DownloadableContentPackageFoundEvent) and shows their store page.
    public interface IDownloadableContentManager : IDisposable
    {
        void Initialize();
        void RefreshPlatformPackages();
        void ShowPlatformProductDetails(IUser user, DownloadableContentStateManager.DlcPackageId packageId);
    }
}
