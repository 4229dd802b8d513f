using Steamworks;

namespace Melbetix.SuperLucky.DownloadableContent.Steam
{
    /// <summary>
    ///     DLC package information on Steam.
    /// </summary>
    public class SteamDownloadableContentPackage : IDownloadableContentPackage
    {
        #region Fields

        public AppId_t AppId;

        #endregion

        #region Properties

        public bool IsLicensed { get { return SteamApps.BIsDlcInstalled(AppId); } }

        public string ProductId { get { return AppId.ToString(); } }
        
        public DownloadableContentStateManager.DlcPackageId DlcId { get; set; }

        /// <summary>
        ///     Platform data.
        /// </summary>
        public object PlatformData { get { return null; } }

        /// <summary>
        ///     Description fo the package.
        /// </summary>
        public string Description { get { return null; } }

        /// <summary>
        ///     Display name for the package.
        /// </summary>
        public string DisplayName { get { return null; } }

        /// <summary>
        ///     Unique id of the package.
        /// </summary>
        public string ContentId { get { return null; } }

        #endregion

        #region Methods

        /// <summary>
        ///     Update this instance based on platform data.
        /// </summary>
        /// <param name="manager"></param>
        /// <param name="platformData">Platform-specific information.</param>
        public void UpdateFromPlatformData(IDownloadableContentManager manager, object platformData)
        {
            AppId = (AppId_t) platformData;
        }

        #endregion
    }
}
