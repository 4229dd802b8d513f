/*
 * Maps strings to replacements set up in the inspector. Awake copies the list into a
 * case-insensitive dictionary. Both TryReplaceString overloads look up that dictionary and return
 * the input unchanged when it has no entry.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class StringReplacements : MonoBehaviour
{
    [Serializable]
    public class StringReplacement
    {
        public string ToReplace;
        public string Replacement;
    }

    [Tooltip("List of string replacements - currently used by AnimationEffects to replace audio event names")]
    public List<StringReplacement> StringReplacementList = new List<StringReplacement>();

    /// <summary>
    /// Filled only in Awake, so list entries added later are not used.
    /// </summary>
    private Dictionary<string, string> _stringReplacementDictionary = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    private void Awake()
    {
        for (int i = 0; i < StringReplacementList.Count; i++)
        {
            var replacement = StringReplacementList[i];
            // Entries with a null or empty key are skipped.
            if (string.IsNullOrEmpty(replacement.ToReplace))
            {
                continue;
            }
            // Indexer assignment lets a later entry override an earlier one with the same key,
            // ignoring case.
            _stringReplacementDictionary[replacement.ToReplace] = replacement.Replacement;
        }
    }

    public bool TryReplaceString(string originalString, out string replacementString)
    {
        if (_stringReplacementDictionary != null &&
            _stringReplacementDictionary.TryGetValue(originalString, out replacementString))
        {
            return true;
        }
        replacementString = originalString;
        return false;
    }

    /// <summary>
    /// Convenience form that drops the found or not-found result and returns either the replacement
    /// or the original.
    /// </summary>
    public string TryReplaceString(string originalString)
    {
        string replacementString;
        TryReplaceString(originalString, out replacementString);
        return replacementString;
    }

}
