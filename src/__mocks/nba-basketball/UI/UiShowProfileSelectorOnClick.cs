/*
 * A button that asks the user manager for a login prompt and raises a static flag marking the
 * profile selection as manual.
 */
using Melbetix.Unity.Config;
using Melbetix.SuperLucky.UserManagement;

namespace Melbetix.SuperLucky.Ui
{
  public class UiShowProfileSelectorOnClick : UIButton
  {
    public static bool IsDoingManualUserSelect = false;

    private IUserManager _userManager;

    protected override void OnClick()
    {
      base.OnClick();
      // The manager is resolved in Start, so clicks before Start, or with no registered manager,
      // only run the base click.
      if (_userManager != null)
      {
        IsDoingManualUserSelect = true;
        _userManager.RequestUserLogin();
      }
    }

    protected override void Start()
    {
      base.Start();
      _userManager = TypeRegistry.Resolve<IUserManager>();
    }
  }
}
