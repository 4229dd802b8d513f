/*
 * Builds a level-crafting menu once the camera is ready: it loads generation sockets, fills rows
 * of clickable tiles for platform and hazard sets, and on craft writes the chosen socket names
 * into persisted generation data before reloading a scene. Start must finish before crafting,
 * because it fills the tile lists and the always-use socket names that OnCraftButtonClicked reads.
 * Tiles report clicks through OnTileClicked, which shows or hides the content image of platform
 * and hazard tiles only. Cancel returns to the hub map.
 */
using InControl;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Melbetix.SuperLucky.LevelGeneration;
using System;
using Melbetix.SuperLucky.Camera;

namespace Melbetix.SuperLucky.Ui
{
	public class UiLevelCrafting : MonoBehaviour, ISelectHandler, IDeselectHandler, ICancelHandler
	{
		/// <summary>
		/// Assigned in Awake, so it is only valid once this object has awakened.
		/// </summary>
		public static UiLevelCrafting Instance;

		[SerializeField]
		UnityEngine.Camera _uiCamera = null;
		[SerializeField]
		GameObject _rowSelectWorld = null;
		[SerializeField]
		GameObject _rowSelectPlatforms = null;
		[SerializeField]
		GameObject _rowSelectHazards = null;
		[SerializeField]
		GameObject _rowSelectExtras = null;
		[SerializeField]
		UnityEngine.UI.Button _craftButton = null;
		[SerializeField]
		GameObject _tilePrefab = null;

		[SerializeField]
		string _cardFolder = "LevelGeneration/Sockets";

		[SerializeField]
		List<string> _platformCategories = new List<string>();
		[SerializeField]
		List<string> _encounterCategories = new List<string>();

		/// <summary>
		/// Platform sets whose socket TypeID is listed here get no tile; their socket names go into
		/// every crafted filter list instead.
		/// </summary>
		[SerializeField]
		List<string> _socketTypesToAlwaysUse = new List<string>();

		InControlInputModule _inputModule;
		EventSystem _eventSystem;

		SocketLookup _socketLookup;

		List<Tile> _platformTiles = new List<Tile>();
		List<Tile> _hazardTiles = new List<Tile>();

		UiImageTile _worldSelection;
		UiImageTile _platformSelection;
		UiImageTile _hazardSelection;
		UiImageTile _extraSelection;

		/// <summary>
		/// Socket object names collected in Start, placed at the front of the filter on each craft.
		/// </summary>
		List<string> _socketsToAlwaysUse = new List<string>();

		public void OnCancel(BaseEventData eventData)
		{
			ReturnToHub();
		}

		public void OnDeselect(BaseEventData eventData)
        {
        }

        public void OnSelect(BaseEventData eventData)
        {

        }

		public void ReturnToHub()
		{
			GameHook.Instance.LoadMetamap(false);
		}

		/// <summary>
		/// Only platform and hazard tiles, identified by their parent row, show their image when
		/// selected; World and Misc tiles keep theirs enabled from Start.
		/// </summary>
		void OnTileClicked(UiImageTile tile, bool selected)
		{
			if (_rowSelectPlatforms.transform == tile.transform.parent || _rowSelectHazards.transform == tile.transform.parent)
			{
				tile.ContentImage.enabled = selected;
			}
		}

		/// <summary>
		/// Rebuilds the socket filter from scratch each time, so earlier crafts leave nothing
		/// behind. Example: always-use socket A, selected platform B and selected hazard C give the
		/// list A, B, C in that order.
		/// </summary>
		public void OnCraftButtonClicked()
		{
			DeckBasedLevelGenerator.PersistedGenerationData persitedGenerationData = StaticData.Get<DeckBasedLevelGenerator.PersistedGenerationData>();
			persitedGenerationData.SocketFilterList = new List<string>();
			persitedGenerationData.SocketFilterList.AddRange(_socketsToAlwaysUse);

			for (int i = 0; i < _platformTiles.Count; ++i)
			{
				if (_platformTiles[i].ImageTile.ClickSelected)
				{
					persitedGenerationData.SocketFilterList.Add(_platformTiles[i].SocketName);
				}
			}

			for (int i = 0; i < _hazardTiles.Count; ++i)
			{
				if (_hazardTiles[i].ImageTile.ClickSelected)
				{
					persitedGenerationData.SocketFilterList.Add(_hazardTiles[i].SocketName);
				}
			}

			// The int overload excludes the upper bound, so the seed runs from int.MinValue to
			// int.MaxValue minus one.
			persitedGenerationData.Seed = UnityEngine.Random.Range(int.MinValue, int.MaxValue);
			persitedGenerationData.SeedWasSelected = true;

			GameHook.Instance.LoadScene("DeckLevelGenerationTest", GameHook.LoadType.Reload);
		}

		private void Awake()
		{
			Instance = this;
			_inputModule = GetComponent<InControlInputModule>();
			_eventSystem = GetComponent<EventSystem>();
		}

		IEnumerator Start()
		{
			// Waits frame by frame until the camera motor exists and reports ready; tile building
			// and UI camera activation happen only after that.
			while (CameraMotor.Instance == null || !CameraMotor.Instance.ReadyToGo)
				yield return null;

			// Reuses an existing lookup if one is already set, otherwise gets one through
			// EnsureComponent on this object.
			if (_socketLookup == null)
			{
				_socketLookup = HelperFunctions.EnsureComponent<SocketLookup>(this);
			}

			_socketLookup.LoadSockets(_cardFolder);

			// Platform categories read each socket's Platforms and encounter categories its
			// PlacementItems, giving one lottery per row.
			Lottery<DeckBasedLevelGenerator.SetInfo> platformSetInfo = _socketLookup.GetSetInfoLotteryForCategories(_platformCategories, (GenerationSocket socket) => { return socket.Platforms; });
			Lottery<DeckBasedLevelGenerator.SetInfo> encounterSetInfo = _socketLookup.GetSetInfoLotteryForCategories(_encounterCategories, (GenerationSocket socket) => { return socket.PlacementItems; });

			Lottery<DeckBasedLevelGenerator.SetInfo> platformSetInfoFiltered = new Lottery<DeckBasedLevelGenerator.SetInfo>();

			// Listed socket types are kept out of the tile row and remembered by socket name;
			// every other set keeps its tickets in the filtered lottery.
			foreach (Lottery<DeckBasedLevelGenerator.SetInfo>.Item item in platformSetInfo.EachItem)
			{
				if (_socketTypesToAlwaysUse.Contains(item.Value.Socket.TypeID))
				{
					_socketsToAlwaysUse.Add(item.Value.Socket.gameObject.name);
				}
				else
				{
					platformSetInfoFiltered.Add(item.Value, item.Tickets);
				}
			}

			// World and Misc each get one named tile; the platform and hazard rows get one tile
			// per lottery item.
			_worldSelection	 = AddImageTile(_rowSelectWorld, _tilePrefab, "World");
			_platformSelection = PopulateRow(_platformTiles, _rowSelectPlatforms, platformSetInfoFiltered, _tilePrefab);
			_hazardSelection = PopulateRow(_hazardTiles, _rowSelectHazards, encounterSetInfo, _tilePrefab);
			_extraSelection		= AddImageTile(_rowSelectExtras, _tilePrefab, "Misc");

			_worldSelection.ContentImage.enabled = true;
			_extraSelection.ContentImage.enabled = true;

			// Focus starts on the World tile so keyboard or pad navigation has a starting target.
			_eventSystem.firstSelectedGameObject = _worldSelection.gameObject;

			_uiCamera.gameObject.SetActive(true);
		}

		/// <summary>
		/// Pairs a spawned tile with the socket name that is added to the filter list when the tile
		/// is click-selected.
		/// </summary>
		private class Tile
		{
			public UiImageTile ImageTile;
			public string SocketName;
		}

		/// <summary>
		/// Appends one tile per lottery item to tileList and returns the first tile made, or null
		/// when the lottery is null or has no items.
		/// </summary>
		UiImageTile PopulateRow(List<Tile> tileList, GameObject rowContainer, Lottery<DeckBasedLevelGenerator.SetInfo> itemLottery, GameObject tilePrefab)
		{
			if (itemLottery == null)
				return null;

			UiImageTile firstTile = null;
			foreach (Lottery<DeckBasedLevelGenerator.SetInfo>.Item item in itemLottery.EachItem)
			{
				Tile newTile = new Tile();
				newTile.SocketName = item.Value.Socket.gameObject.name;
				newTile.ImageTile = AddImageTile(rowContainer, tilePrefab, item.Value.Socket.gameObject.name);

				if (firstTile == null)
				{
					firstTile = newTile.ImageTile;
				}

				tileList.Add(newTile);
			}

			return firstTile;
		}

		UiImageTile AddImageTile(GameObject container, GameObject tilePrefab, string name)
		{
			// Each tile is a prefab copy parented under the row; its scale is reset to one, and
			// its local z is set to a small fixed value while x and y are kept.
			GameObject tile = Instantiate(_tilePrefab);
			tile.transform.parent = container.transform;
			tile.transform.localScale = Vector3.one;
			tile.transform.localPosition = new Vector3(tile.transform.localPosition.x, tile.transform.localPosition.y, 0.001f);

			// The label is optional; without a TMP_Text child the tile stays unnamed.
			TMP_Text tmpText = tile.GetComponentInChildren<TMP_Text>();
			if (tmpText != null)
			{
				tmpText.text = name;
			}

			UiImageTile uiImageTile = tile.GetComponent<UiImageTile>();
			// Every tile, including World and Misc, sends its clicks to OnTileClicked.
			uiImageTile.OnClickCallback = OnTileClicked;

			tile.SetActive(true);

			return uiImageTile;
		}
	}
}
