/*
 * Shows one save profile's progress and makes it the current profile when clicked. Start calls
 * Refresh, which loads the profile's JSON record, shows OpenContent or Content depending on
 * whether the intro item was collected, and fills in the key, present and progress texts. OnClick
 * stores ProfileFile as the current profile, saves the settings, clears tutorial event data and
 * sends ProfileSelectedMessageName upwards for a parent to handle.
 */
using TMPro;
using UnityEngine;

using Melbetix.Unity.Audio;

public class UISelectProfileOnClick : UIButton
{
    public TextMeshPro PawCountText;
    public TextMeshPro PresentCountText;
    public TextMeshPro ProfileText;
    public TextMeshPro ProgressText;
    public GameObject OpenContent;
    public GameObject Content;

    public string ProfileFile;
    public string ProfileSelectedMessageName = "OnSaveProfileSelected";
    public string CompleteText = "100%!";
    public string HasSeenIntroItem = "has_seen_intro";

    protected override void OnClick()
    {
        // An empty ProfileFile makes the button inert, so even the base click handling is skipped.
        if (string.IsNullOrEmpty(ProfileFile))
        {
            return;
        }

        base.OnClick();

        // Send event to manager
        PersistentSettings.Instance.CurrentSaveProfile = this.ProfileFile;
        PersistentSettings.Instance.SaveToFile();

        // Clear all tutorial events so the player will see them again on
        // this profile, if they haven't seen them on this profile.
        StaticData.Clear<TutorialEvents>();

        // Tell the main menu we selected a profile.
        base.SendMessageUpwards(this.ProfileSelectedMessageName);

    }

    private void Refresh()
    {
        SaveFile record = GameDB.LoadJSONRecord<SaveFile>(ProfileFile);

        if (record == null)
        {
            Debug.LogErrorFormat("Failed to load save file for \"{0}\"!", this.ProfileFile);
            return;
        }

        bool hasSeenIntro = record.HasCollectedItem(HasSeenIntroItem);

        if (OpenContent != null)
        {
            OpenContent.SetActive(!hasSeenIntro);
        }

        if (Content != null)
        {
            Content.SetActive(hasSeenIntro);
        }

        // A profile that has not seen the intro shows only OpenContent, so no counts are computed
        // for it.
        if (!hasSeenIntro)
        {
            return;
        }

        int keyCount = record.CalculateTotalKeys(true);
        int presentCount = record.CalculateTotalPresents();

        int maximumKeys = record.CalculateMaximumKeys();
        int maximumPresents = record.CalculateMaximumPresents();

        int totalCount = keyCount + presentCount;
        int maximumCount = maximumKeys + maximumPresents;

        float perc = (float)totalCount / (float)maximumCount;

        if (ProgressText != null)
        {
            // The percentage is capped at 99 until the totals match, so 199 of 200 (99.5%, which
            // rounds to 100) shows 99%. At or above the maximum, including when both totals are
            // zero, CompleteText is shown instead.
            if (totalCount < maximumCount)
            {
                ProgressText.text = string.Format("{0}%", Mathf.Min(Mathf.RoundToInt(perc * 100.0f), 99));
            }
            else
            {
                ProgressText.text = this.CompleteText;
            }
        }

        if (PawCountText != null)
        {
            PawCountText.text = string.Format("{0}/{1}", keyCount, maximumKeys);
        }

        if (PresentCountText != null)
        {
            PresentCountText.text = string.Format("{0}/{1}", presentCount, maximumPresents);
        }
    }

    protected override void Start()
    {
        base.Start();
        this.Refresh();
    }
}
