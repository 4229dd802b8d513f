using System;
using Melbetix.SuperLucky.Config;
using Melbetix.SuperLucky.Global;
using Melbetix.SuperLucky.UserManagement;
using Melbetix.Unity.Config;
using Melbetix.Unity.Debug;
using UnityEngine;

namespace Melbetix.SuperLucky.DownloadableContent
{
    /// <summary>
    ///     Manages all DLC content and state.
    /// </summary>
    public class DownloadableContentStateManager : MonoBehaviour
    {
        #region Constants

        /// <summary>
        ///     List of known DLCs for our games.
        /// </summary>
        public enum DlcPackageId
        {
            /// <summary>
            ///     None
            /// </summary>
            None = 0,

            /// <summary>
            ///     DLC1
            /// </summary>
            Dlc1 = 1,

            /// <summary>
            ///     DLC2
            /// </summary>
            Dlc2 = 2
        }

        #endregion

        #region Constructors

        /// <summary>
        ///     Save singleton for this manager
        /// </summary>
        private void Awake()
        {
            // Handlers are registered here, but _manager is only resolved in Start. DLC events
            // that arrive before Start are logged and dropped by CheckManagerIsNotNull.
            Instance = this;
            ApplicationEvents.Node.RegisterEventHandler<DownloadableContentPackageFoundEvent>(OnDlcFound);
            ApplicationEvents.Node.RegisterEventHandler<DownloadableContentPackageLicenseChangedEvent>(OnDlcLicenseChanged);
            ApplicationEvents.Node.RegisterEventHandler<PrimaryUserStateChangedEvent>(OnPrimaryUserStateChanged);
            ApplicationEvents.Node.RegisterEventHandler<UserSignInCanceled>(OnUserSignInCanceled);
        }

        private void Start()
        {
            // Until this runs, Initialize and RefreshEntitlements do nothing and ShowDlcInStore
            // logs an error.
            _manager = TypeRegistry.Resolve<IDownloadableContentManager>();
        }

        /// <summary>
        ///     Called on destruction
        /// </summary>
        private void OnDestroy()
        {
            ApplicationEvents.RemoveEventHandler<DownloadableContentPackageFoundEvent>(OnDlcFound);
            ApplicationEvents.RemoveEventHandler<DownloadableContentPackageLicenseChangedEvent>(OnDlcLicenseChanged);
            ApplicationEvents.RemoveEventHandler<PrimaryUserStateChangedEvent>(OnPrimaryUserStateChanged);
            ApplicationEvents.RemoveEventHandler<UserSignInCanceled>(OnUserSignInCanceled);
            // Disposes the resolved manager before the singleton is cleared.
            ReleaseDlc();
            Instance = null;
        }

        /// <summary>
        ///     Release/remove references.
        /// </summary>
        private void ReleaseDlc()
        {
            if (_manager != null) {
                _manager.Dispose();
            }
        }

        /// <summary>
        ///     Checks to see if the manager is not null, generates an appropriate log statement if not.
        /// </summary>
        /// <param name="eventObj">Event received (can be null if operation is required).</param>
        /// <returns>True if not null, false if null.</returns>
        private bool CheckManagerIsNotNull(object eventObj = null)
        {
            // eventObj only chooses the log wording and is formatted through its ToString.
            if (_manager == null) {
                if (eventObj == null) {
                    DebugMelbetix.LogError(string.Format("DLC Manager reference is null, yet we want to perform an operation with it"), this);
                }
                else {
                    DebugMelbetix.LogError(string.Format("DLC Manager reference is null, yet we received a DLC event {0}", eventObj), this);
                }
                return false;
            }

            return true;
        }

        #endregion

        #region Delegates

        /// <summary>
        ///     Delegate for notifying clients that entitlements have changed.
        /// </summary>
        public delegate void OnEntitlementsChangedDelegate();

        #endregion

        #region Properties

        /// <summary>
        ///     Singleton instance of the manager
        /// </summary>
        public static DownloadableContentStateManager Instance { get; private set; }

        #endregion

        #region Fields

        /// <summary>
        /// This field is static, so subscriptions outlive any single instance of the manager and
        /// stay until they are removed.
        /// </summary>
        public static OnEntitlementsChangedDelegate OnEntitlementsChanged = null;

        /// <summary>
        ///     DLC Manager interface
        /// </summary>
        private IDownloadableContentManager _manager;

        /// <summary>
        ///     Package information for dlc1.
        /// </summary>
        private IDownloadableContentPackage _dlc01;

        /// <summary>
        ///     Package information for dlc2.
        /// </summary>
        private IDownloadableContentPackage _dlc02;

        #endregion

        #region Methods

        /// <summary>
        ///     Retrieve the package, based on the DLC id.
        /// </summary>
        /// <param name="packageId">Package id.</param>
        /// <returns>The package being looked for, or null if not found.</returns>
        private IDownloadableContentPackage GetDlcPackage(DlcPackageId packageId)
        {
            // A package is null here until OnDlcFound has stored it for that id. None and any
            // other id log an error and return null.
            switch (packageId) {
                case DlcPackageId.Dlc1:
                    return _dlc01;
                case DlcPackageId.Dlc2:
                    return _dlc02;
            }

            DebugMelbetix.LogError(string.Format("DLC '{0}' not supported yet", packageId), this);
            return null;
        }

        /// <summary>
        ///     Checks to see if the user is currently entitled to a dlc package.
        /// </summary>
        /// <param name="packageId">Package id being looked up.</param>
        /// <returns>True if user is entitled, false otherwise.</returns>
        public bool IsUserEntitledToDlc(DlcPackageId packageId)
        {
            // Unknown ids, None and packages that have not been found yet all read as not
            // entitled.
            IDownloadableContentPackage package = GetDlcPackage(packageId);
            if (package == null) {
                return false;
            }
            return package.IsLicensed;
        }

        /// <summary>
        ///     Show on the platform product details about the DLC.
        /// </summary>
        /// <param name="packageId">DLC package being shown.</param>
        public void ShowDlcInStore(DlcPackageId packageId)
        {
            // Checks run in this order: a real id and a manager, then a user manager, then a
            // logged-in primary user. Any failure logs and returns without opening the store.
            if (packageId == DlcPackageId.None || !CheckManagerIsNotNull()) {
                DebugMelbetix.LogError(string.Format("Cannot show store for DLC '{0}'", packageId), this);
                return;
            }

            IUserManager userMgr = TypeRegistry.Resolve<IUserManager>();
            if (userMgr == null) {
                DebugMelbetix.LogError(string.Format("Cannot show store for DLC '{0}', user manager is null", packageId), this);
                return;
            }

            IUser user = userMgr.GetPrimaryUser();
            if (user == null || user.GetState() != UserState.LoggedIn) {
                DebugMelbetix.LogError(string.Format("Cannot show store for DLC '{0}', primary user is null or not logged in", packageId), this);
                return;
            }

            _manager.ShowPlatformProductDetails(user, packageId);
        }

        #endregion

        #region User-generated code

        /// <summary>
        ///     Request the DLC manager to refresh the entitlements.
        /// </summary>
        public void RefreshEntitlements()
        {
            // Skipped silently while the manager is unresolved, unlike the operations that log.
            if (_manager == null) {
                return;
            }
            _manager.RefreshPlatformPackages();
        }


        /// <summary>
        /// Fires off OnEntitlementsChanged event notification to the listeners
        /// </summary>
        public void FireEntitlementsChangedNotification()
        {
            // The delegate is null when nobody has subscribed, which is why it is checked before
            // the call.
            if (OnEntitlementsChanged != null) {
                OnEntitlementsChanged();
            }
        }

        /// <summary>
        ///     Handle event received when a DLC has been found.
        /// </summary>
        /// <param name="e">Event data.</param>
        private void OnDlcFound(DownloadableContentPackageFoundEvent e)
        {
            if (!CheckManagerIsNotNull(e)) {
                return;
            }

            // A second found event for the same id replaces the stored package. Unsupported ids
            // return before any notification is fired.
            switch (e.Package.DlcId) {
                case DlcPackageId.Dlc1:
                    _dlc01 = e.Package;
                    break;
                case DlcPackageId.Dlc2:
                    _dlc02 = e.Package;
                    break;
                default:
                    DebugMelbetix.LogError(string.Format("DLC '{0}' not supported yet", e.Package.DlcId), this);
                    return;
            }

            FireEntitlementsChangedNotification();
        }

        /// <summary>
        ///     Handle event received when a DLC license has changed.
        /// </summary>
        /// <param name="e">Event data.</param>
        private void OnDlcLicenseChanged(DownloadableContentPackageLicenseChangedEvent e)
        {
            if (!CheckManagerIsNotNull(e)) {
                return;
            }

            // Nothing is stored here. IsUserEntitledToDlc reads IsLicensed from the package kept
            // by OnDlcFound.
            FireEntitlementsChangedNotification();
        }

        /// <summary>
        ///     Handle event received when primary user changes its state.
        /// </summary>
        /// <param name="e">Event data</param>
        private void OnPrimaryUserStateChanged(PrimaryUserStateChangedEvent e)
        {
            // Any state change triggers a refresh, whatever the new state is.
            RefreshEntitlements();
        }

        /// <summary>
        ///     Handle event received when primary user cancels the sign in procedure (e.g., pressing ESC during platform login).
        /// </summary>
        /// <param name="e">Event data</param>
        private void OnUserSignInCanceled(UserSignInCanceled e)
        {
            // A canceled sign-in requests a refresh, just as a state change does.
            RefreshEntitlements();
        }

        public void Initialize()
        {
            // Does nothing before Start has resolved the manager.
            if (_manager == null) {
                return;
            }
            _manager.Initialize();
        }

        #endregion
    }
}
