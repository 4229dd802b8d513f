/*
 * Builds a save-profile picker at startup by instantiating one ProfilePrefab button per entry in
 * ProfileNames. Each button goes under the UIList's layout root, shows its name and gets a save
 * file name from ProfileFormat with a 1-based index. The list is then laid out and registered with
 * GlobalInputManager. When OnSaveProfileSelected runs, the menu drops its input listener, shrinks
 * and destroys itself.
 */
using System.Collections;
using System.Collections.Generic;
using Melbetix.SuperLucky.Input;
using Melbetix.Unity.Debug;
using UnityEngine;

public class UISaveProfileMenu : MonoBehaviour {

    public GameObject ProfilePrefab;

    public List<string> ProfileNames = new List<string>();
    public string ProfileFormat = "Profile_{0}";

    public Transform ScaleTarget;

    bool _profileSelected;
    UIList _list;

    private void Start() {
        if (ProfilePrefab == null) {
            return;
        }

        // The prefab is checked once up front, so no buttons are built when it lacks the component
        // each button relies on.
        if (ProfilePrefab.GetComponent<UISelectProfileOnClick>() == null) {
            DebugMelbetix.LogError("Buttons don't have UISelectProfileOnClick component!");
            return;
        }

        _list = GetComponent<UIList>();
        if (_list == null) {
            return;
        }
        for (int i = 0; i < ProfileNames.Count; ++i) {
            var button = Instantiate(ProfilePrefab, Vector3.zero, Quaternion.identity);
            if (_list.LayoutStart != null) {
                button.transform.SetParent(_list.LayoutStart, false);
            }
            _list.ListObjects.Add(button);
                
            var profileButton = button.GetComponent<UISelectProfileOnClick>();
            if (profileButton != null) {
                // With the default format, the first name (i = 0) maps to Profile_1 and the second
                // to Profile_2.
                profileButton.ProfileFile = string.Format(ProfileFormat, i + 1);
                if (profileButton.ProfileText != null) {
                    profileButton.ProfileText.text = ProfileNames[i];
                }
            }
        }

        _list.DoLayout();

        GlobalInputManager.AddListener(_list);
    }

    void OnSaveProfileSelected() {
        // The flag turns later calls into no-ops, so the listener is removed and the teardown
        // coroutine started only once.
        if (_profileSelected) {
            return;
        }

        GlobalInputManager.RemoveListener(_list);
        _profileSelected = true;
        StartCoroutine(DestroyMe());
    }

    IEnumerator DestroyMe() {
        if (ScaleTarget != null) {
            GenericTween.ScaleTo(ScaleTarget, ScaleTarget.localScale * 0.1f, 0.35f, true, true);
            // Unscaled time keeps this 0.35 s wait running even when Time.timeScale is zero.
            float endTime = Time.unscaledTime + 0.35f;
            while (Time.unscaledTime < endTime) {
                yield return null;
            }
        }
        Destroy(this.gameObject);
    }
}
