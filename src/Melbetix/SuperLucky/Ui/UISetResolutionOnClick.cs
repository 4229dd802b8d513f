using Melbetix.Unity.Utility;

namespace Melbetix.SuperLucky.Ui
{
    // Options button that applies the resolution the resolution list has under its picker, and keeps it.
    public class UISetResolutionOnClick : UIButton
    {
        public GraphicsSettings.SResolution SResolution;

        protected override void OnClick()
        {
            base.OnClick();
            if (GraphicsSettings.Instance == null)
            {
                return;
            }
            GraphicsSettings.Instance.Resolution = SResolution;
            GraphicsSettings.Instance.ApplyAllSettings();
            GraphicsSettings.Instance.Save();
        }
    }
}
