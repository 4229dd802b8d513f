namespace Melbetix.SuperLucky.DownloadableContent
{
    /// <summary>
    ///     Event sent when a platform event is being fired, and a DLC was inspected.
    /// </summary>
    public class DownloadableContentPackageFoundEvent
    {
        #region Constructors

        /// <summary>
        /// Package can only be set here. The state manager stores it under its DlcId.
        /// </summary>
        public DownloadableContentPackageFoundEvent(IDownloadableContentPackage package)
        {
            Package = package;
        }

        #endregion

        #region Properties

        /// <summary>
        ///     Description (in readable format) of the package.
        /// </summary>
        public IDownloadableContentPackage Package { get; private set; }

        #endregion
    }
}
