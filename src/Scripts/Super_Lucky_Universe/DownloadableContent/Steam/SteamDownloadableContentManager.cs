using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Melbetix.SuperLucky.Global;
using Melbetix.Unity.Debug;
using Steamworks;
using Melbetix.SuperLucky.UserManagement;
using Melbetix.SuperLucky.Ui;

namespace Melbetix.SuperLucky.DownloadableContent.Steam
{
    /// <summary>
    ///     Manager that supports DLCs on Steam.
    /// </summary>
    public class SteamDownloadableContentManager : IDownloadableContentManager, IDisposable
    {
        #region Fields

        /// <summary>
        ///     Callback when a DLC Package has been found.
        /// </summary>
        private Callback<DlcInstalled_t> _dlcInstalled;

        /// <summary>
        ///     Links DLC appId with our internal id for supported DLC packages.
        /// </summary>
        private static readonly Dictionary<string, DownloadableContentStateManager.DlcPackageId> _packageIdMap = new Dictionary<string, DownloadableContentStateManager.DlcPackageId> {
            { "849930", DownloadableContentStateManager.DlcPackageId.Dlc1 },
            { "849931", DownloadableContentStateManager.DlcPackageId.Dlc2 }
        };

        /// <summary>
        ///     Collection of all packages found so far by AppId.
        /// </summary>
        private Dictionary<string, SteamDownloadableContentPackage> _packages = new Dictionary<string, SteamDownloadableContentPackage>();

        #endregion

        #region Properties

        #endregion

        #region Methods

        /// <summary>
        ///     Inspect all the DLCs available. Trigger event for each DLC found.
        /// </summary>
        public void RefreshPlatformPackages()
        {
            int dlcCount = SteamApps.GetDLCCount();
            for (int idx = 0; idx < dlcCount; idx++) {
                AppId_t appId;
                bool isInstalled;
                string appDescription;
                if (!SteamApps.BGetDLCDataByIndex(idx, out appId, out isInstalled, out appDescription, 128)) {
                    DebugMelbetix.LogError("Failed to retrieve valid DLC info for index " + idx);
                    continue;
                }

                bool isNew;
                SteamDownloadableContentPackage package = GetOrAddPackageById(appId.ToString(), out isNew);
                package.UpdateFromPlatformData(this, appId);

                DownloadableContentStateManager.DlcPackageId dlcId;
                if (!_packageIdMap.TryGetValue(package.ProductId.ToUpper(CultureInfo.InvariantCulture), out dlcId)) {
                    DebugMelbetix.LogError("Could not match package identifier for AppId: " + package.ProductId);
                    return;
                }
                package.DlcId = dlcId;

                if (isNew) {
                    ApplicationEvents.Node.SendEvent(new DownloadableContentPackageFoundEvent(package));
                }
            }
        }

        /// <summary>
        ///     Bring up the platform product details for the specified entitlement.
        /// </summary>
        /// <param name="user">User requesting the product details.</param>
        /// <param name="packageId">Package being shown.</param>
        public void ShowPlatformProductDetails(IUser user, DownloadableContentStateManager.DlcPackageId packageId)
        {
            if (!SteamUtils.IsOverlayEnabled()) {
                UiDialogueBox.ShowDialogue("steam_overlayrequired_storefunction", "generic_confirm", null);
                return;
            }
            if (packageId == DownloadableContentStateManager.DlcPackageId.None) {
                return;
            }

            SteamDownloadableContentPackage package = _packages.FirstOrDefault(kvp => kvp.Value.DlcId == packageId).Value;
            if (package == null) {
                return;
            }

            SteamFriends.ActivateGameOverlayToStore(package.AppId, EOverlayToStoreFlag.k_EOverlayToStoreFlag_None);
        }

        /// <summary>
        ///     Initialize this manager
        /// </summary>
        public void Initialize()
        {
            _dlcInstalled = Callback<DlcInstalled_t>.Create(OnDlcInstalled);
        }

        public void Dispose()
        {

        }

        /// <summary>
        ///     Handle callback for when a DLC was found.
        /// </summary>
        /// <param name="pCallback">Event payload.</param>
        private void OnDlcInstalled(DlcInstalled_t pCallback)
        {
            RefreshPlatformPackages();
        }

        private SteamDownloadableContentPackage GetOrAddPackageById(string id, out bool isNew)
        {
            isNew = false;
            SteamDownloadableContentPackage package;
            if (!_packages.TryGetValue(id, out package)) {
                isNew = true;
                package = new SteamDownloadableContentPackage();
                _packages.Add(id, package);
            }
            return package;
        }

        #endregion
    }
}
