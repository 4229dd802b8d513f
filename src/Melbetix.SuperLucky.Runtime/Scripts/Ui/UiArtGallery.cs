/*
 * Shows a gallery of art pieces as a board of tiles plus a full-screen viewer, switching between
 * the two through Unity event-system selection. Start builds one tile per piece, giving locked
 * pieces a shared locked texture. Clicking an unlocked tile loads its texture, stores the current
 * selection and selects the gallery object, whose OnSelect swaps to the full-screen view.
 * Cancelling there reselects the stored tile, which deselects the gallery and restores the board
 * through OnDeselect. Cancelling on the board leaves for the hub.
 */
using Melbetix.SuperLucky;
using Melbetix.SuperLucky.Effects;
using Melbetix.SuperLucky.Global;
using Melbetix.SuperLucky.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using InControl;

namespace Melbetix.SuperLucky.Ui
{
    public class UiArtGallery : MonoBehaviour, UnityEngine.EventSystems.ISelectHandler, UnityEngine.EventSystems.IDeselectHandler, UnityEngine.EventSystems.ICancelHandler
    {
        /// <summary>
        /// Assigned in Awake, so with several galleries the last one to wake is the one held here.
        /// </summary>
        public static UiArtGallery Instance;
        public void OnCancel(UnityEngine.EventSystems.BaseEventData eventData)
        {
            if (_fullScreenImageContainer.activeSelf)
            {
                eventSystem.SetSelectedGameObject(tileSelection);
            }
            else
            {
                ReturnToHub();
            }
        }

        public void OnDeselect(UnityEngine.EventSystems.BaseEventData eventData)
        {
            DisplayTileBoard();
        }

        public void OnSelect(UnityEngine.EventSystems.BaseEventData eventData)
        {
            _fullScreenImageContainer.SetActive(true);
            _tileBoardContainer.SetActive(false);		
        }
        [Serializable]
        public class ArtPiece
        {
            public Texture Texture;
            public bool Locked;
        }
        [SerializeField] Texture _lockedTexture;
        [SerializeField] RawImage _fullScreenImage;
        [SerializeField] GameObject _fullScreenImageContainer;
        [SerializeField] GameObject _tileBoardContainer;
        [SerializeField] GameObject _tilePrefab;
        [SerializeField] List<ArtPiece> _artPieces = new List<ArtPiece>();        
        InControlInputModule        _inputModule;
        
        UnityEngine.EventSystems.EventSystem eventSystem;
        GameObject    tileSelection;

        public void OnTileClicked(UiImageTile tile, bool selected)
        {
            // Pieces are matched by texture, so two pieces sharing a texture resolve to the first.
            // A locked tile carries the locked texture, so it finds no piece and stops here unless
            // some piece's own texture is that locked texture.
            var piece = _artPieces.Find(x => x.Texture == tile.ContentImage.texture);
            if (piece == null) { return; }
            if (piece.Locked) { return; }

            _fullScreenImage.texture = tile.ContentImage.texture;
            // Stored so OnCancel can hand focus back to this tile. Selecting the gallery on the
            // next line fires its OnSelect.
            tileSelection = eventSystem.currentSelectedGameObject;
            eventSystem.SetSelectedGameObject(gameObject);
        }

        public void DisplayTileBoard()
        {
            _fullScreenImageContainer.SetActive(false);
            _tileBoardContainer.SetActive(true);
        }

        public void ReturnToHub()
        {
            GameHook.Instance.LoadMetamap(false);
        }

        void Awake()
        {
            Instance = this;
            
            // Both components are read from this same GameObject, so the EventSystem must sit
            // alongside the gallery for the selection code to work.
            _inputModule = GetComponent<InControlInputModule>();
            eventSystem = GetComponent<UnityEngine.EventSystems.EventSystem>();
           
        }

        void Start()
        {
            // This is the fallback first selection. It is replaced by the first tile below, so
            // only an empty piece list leaves the gallery itself selected first.
            eventSystem.firstSelectedGameObject = gameObject;

            // Create a tile from the prfabTile for each artpiece.
            for (int i = 0; i < _artPieces.Count; i++)
            {
                var artPiece = _artPieces[i];
                var tile = Instantiate(_tilePrefab);
                // Assigning parent this way keeps the world position, so the local scale is reset
                // to one afterwards. Depth is forced to 0.1 while x and y stay as placed.
                tile.transform.parent = _tileBoardContainer.transform;
                tile.transform.localScale = Vector3.one;
                tile.transform.localPosition = new Vector3(tile.transform.localPosition.x, tile.transform.localPosition.y, 0.1f);

                var imageTile = tile.GetComponent<UiImageTile>();
                if (artPiece.Locked)
                {
                    imageTile.ContentImage.texture = _lockedTexture;
                }
                else
                {
                    imageTile.ContentImage.texture = artPiece.Texture;
                }

                imageTile.OnClickCallback = OnTileClicked;
                tile.SetActive(true);

                if (i == 0)
                {
                    eventSystem.firstSelectedGameObject = tile;
                }
            }
        }
    }
}
