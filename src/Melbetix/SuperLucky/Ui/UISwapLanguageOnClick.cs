namespace Melbetix.SuperLucky.Ui
{
    // Options button that switches the game to the language the language list has under its picker, and keeps it.
    public class UISwapLanguageOnClick : UIButton
    {
        public string LanguageCode;

        protected override void OnClick()
        {
            base.OnClick();
            if (string.IsNullOrEmpty(LanguageCode))
            {
                return;
            }
            PersistentSettings.Instance.LanguageCodeSetting = LanguageCode;
            PersistentSettings.Instance.ApplySettings();
            PersistentSettings.Instance.SaveToLocalFile();
        }
    }
}
