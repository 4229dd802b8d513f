namespace Melbetix.SuperLucky.DownloadableContent
{
    /// <summary>
    ///     Event sent to clients when a DLC's license has changed (e.g., purchased)
    /// </summary>
    public class DownloadableContentPackageLicenseChangedEvent
    {
        #region Constructors

        /// <summary>
        /// Both values are fixed at construction. The state manager's handler does not read
        /// IsLicensed; entitlement queries read IsLicensed from the stored package instead.
        /// </summary>
        public DownloadableContentPackageLicenseChangedEvent(IDownloadableContentPackage package, bool isLicensed)
        {
            Package = package;
            IsLicensed = isLicensed;
        }

        #endregion

        #region Properties

        /// <summary>
        ///     The package being whose license is being checked.
        /// </summary>
        public IDownloadableContentPackage Package { get; private set; }

        /// <summary>
        ///     Whether the changed entitlement means the user is now licensed.
        /// </summary>
        public bool IsLicensed { get; private set; }

        #endregion
    }
}
