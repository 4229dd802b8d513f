/*
 * Builds the socket picking screen and turns the player's picks into a GenerationSelection. Start
 * loads sockets from each configured folder, reads a JSON template and adds one selector row per
 * entry. When Action1 is pressed, Update collects each row's active socket by slot, stores the
 * selection in StaticData and loads the level generator scene, where the selection is read back
 * through StaticData.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Melbetix.SuperLucky.LevelGeneration
{
    public class UIGenerationSocketTemplateSelector : MonoBehaviour
    {
        [SerializeField]
        UIList List;

        [SerializeField]
        List<string> _socketFolders;

        [SerializeField]
        UIGenerationSocketSelector _socketSelector;

        [SerializeField]
        string _testTemplate;

        [SerializeField]
        SocketLookup _socketLookup;

        [SerializeField]
        string _levelGeneratorLevel;

        /// <summary>
        /// A row is only made for an entry with a category, a description and at least one known
        /// socket in that category. The slot is passed on unchecked, and SetSocket later ignores an
        /// empty slot.
        /// </summary>
        void AddSocket(string category, string description, string slot)
        {
            if(string.IsNullOrEmpty(category))
                return;

            if(string.IsNullOrEmpty(description))
                return;

            var sockets = _socketLookup.GetListByCategory(category);

            if(sockets == null || sockets.Count == 0)
                return;

            var instance = UnityEngine.Object.Instantiate(_socketSelector);

            instance.transform.SetParent(List.transform, false);
            instance.SetDescription(description);
            instance.SetSlot(slot);

            instance.SetSockets(sockets);

            List.ListObjects.Add(instance.gameObject);
        }

        void ShowTemplate(SimpleJSON.JSONArray template)
        {
            // Casting to object makes the null check compare the reference itself rather than use
            // any overloaded equality operator.
            if((object)template == null)
                return;

            if(List == null)
                return;

            foreach(SimpleJSON.JSONNode item in template)
            {
                var category = item["category"];
                var description = item["description"];
                var slot = item["slot"];
                AddSocket(category, description, slot);
            }

            List.DoLayout();
        }

        public GenerationSelection CreateGenerationSelection()
        {
            // The selection is marked as coming from crafting. Rows that are null, lack a selector
            // or have no active socket are skipped, and a later row with the same slot overwrites
            // an earlier one.
            var selection = new GenerationSelection(true);

            for(int i = 0; i < List.ListObjects.Count; i++)
            {
                var item = List.ListObjects[i];

                if(item == null)
                    continue;

                var selector = item.GetComponent<UIGenerationSocketSelector>();

                if(selector == null)
                    continue;

                var active = selector.ActiveSocket;

                if(active == null)
                    continue;

                selection.SetSocket(selector.Slot, active);
            }

            return selection;
        }

        private bool _loadingLevel;

        void Update()
        {
            if(_loadingLevel)
                return;

            if(Input.GlobalInputManager.Action1.WasPressed)
            {
                // Set before loading so that later frames return early and the scene load is not
                // started again.
                _loadingLevel = true;

                StaticData.Set(CreateGenerationSelection());

                GameHook.Instance.LoadScene(_levelGeneratorLevel, GameHook.LoadType.Progress);
            }
        }

        void Start()
        {
            foreach(var folder in _socketFolders)
                _socketLookup.LoadSockets(folder);

            ShowTemplate(GameDB.LoadJSONAsset(_testTemplate) as SimpleJSON.JSONArray);

            Input.GlobalInputManager.AddListener(List);
        }
    }
}
