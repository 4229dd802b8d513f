/*
 * Shows the candidate sockets for one generation slot and lets the player step through them with
 * the d-pad while the object is highlighted. SetSlot must come before SetSockets, because
 * SetSockets looks up the slot's current choice in GenerationSelection. It reselects that exact
 * socket instance if the new list contains it, and otherwise picks one at random. ID and Category
 * mirror the chosen socket and are pushed to the text fields by RefreshText.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using TMPro;

namespace Melbetix.SuperLucky.LevelGeneration
{
    public class UIGenerationSocketSelector : MonoBehaviour
    {
        [SerializeField]
        TextMeshPro _idUI;

        [SerializeField]
        TextMeshPro categoryUI;

        [SerializeField]
        TextMeshPro _descriptionUI;

        /// <summary>
        /// Set to -1 by Update when there are no sockets, which makes ActiveSocket return null.
        /// </summary>
        int _currentIndex;

        List<GenerationSocket> _sockets = new List<GenerationSocket>();

        public string Slot { get; private set; }

        public string ID { get; private set; }

        public string Category { get; private set; }

        public string SocketDescription { get; private set; }

        public GenerationSocket ActiveSocket
        {
            get { return _sockets != null && _currentIndex >= 0 && _currentIndex < _sockets.Count ? _sockets[_currentIndex] : null; }
        }

        public void SetSlot(string slot)
        {
            Slot = slot;
        }

        public void SetDescription(string description)
        {
            SocketDescription = description;

            if(_descriptionUI != null)
                _descriptionUI.text = description;
        }

        public void SetSockets(List<GenerationSocket> sockets)
        {
            // Copies the list, so later changes to the caller's list do not affect the selection.
            _sockets = new List<GenerationSocket>(sockets);

            var selection = StaticData.Get<GenerationSelection>();

            var oldSocket = selection.GetSocket(Slot);
            bool foundIndex = false;

            // find old one if there was one
            if(oldSocket != null)
            {
                for(int i = 0; i < _sockets.Count; i++)
                {
                    var newSocket = _sockets[i];

                    if(newSocket == oldSocket)
                    {
                        foundIndex = true;
                        SetIndex(i);
                        break;
                    }
                }
            }

            if(!foundIndex)
            {
                // The upper bound is exclusive, so any valid index can be picked. On an empty list
                // this gives 0, which SetIndex turns into the empty state.
                SetIndex(UnityEngine.Random.Range(0, _sockets.Count));
            }

            RefreshText();
        }

        void RefreshText()
        {
            if(_idUI)
                _idUI.text = ID;

            if(categoryUI != null)
                categoryUI.text = Category;
        }

        void SetEmpty()
        {
            ID = Category = "(Empty)";
            RefreshText();
        }

        /// <summary>
        /// Clamps instead of wrapping, so pressing up at the first socket stays there. It does not
        /// touch the text fields; callers run RefreshText afterwards.
        /// </summary>
        void SetIndex(int index)
        {
            if(_sockets.Count == 0)
            {
                _currentIndex = 0;
                SetEmpty();
                return;
            }

            _currentIndex = Mathf.Clamp(index, 0, _sockets.Count - 1);
            var currentSocket = _sockets[_currentIndex];

            if(currentSocket == null)
            {
                SetEmpty();
                return;
            }

            ID = currentSocket.TypeID;
            Category = currentSocket.CategoryID;
        }

        void Update()
        {
            // Switches to the empty state once only; -1 marks that it has already been done.
            if(_sockets == null || _sockets.Count == 0)
            {
                if(_currentIndex != -1)
                {
                    _currentIndex = -1;
                    SetEmpty();
                }
            }
            else
            {
                if(UIStoreHighlightChanged.IsObjectHighlighted(gameObject))
                {
                    int indexStep = 0;

                    if(InControl.InputManager.ActiveDevice.DPadUp.WasPressed)
                        indexStep = -1;
                    else if(InControl.InputManager.ActiveDevice.DPadDown.WasPressed)
                        indexStep = 1;

                    if(indexStep != 0)
                    {
                        SetIndex(_currentIndex + indexStep);
                        RefreshText();
                    }
                }
            }
        }

        void Start()
        {
            RefreshText();
        }
    }
}
