/*
 * Indexes GenerationSocket prefabs from a resource folder by category and by type ID, then builds
 * a ticket-weighted lottery of socket/object-set pairs for a list of categories. LoadSockets fills
 * the two dictionaries that every lookup reads. Until it has run, lookups return null and the
 * lottery comes back empty.
 */
using System;
using System.Collections.Generic;
using Melbetix.Unity.Storage;
using UnityEngine;

namespace Melbetix.SuperLucky.LevelGeneration
{
	public class SocketLookup : MonoBehaviour
	{
		#region Privates

		private Dictionary<string, List<GenerationSocket>> _socketsByCategory =
			new Dictionary<string, List<GenerationSocket>>();

		private Dictionary<string, List<GenerationSocket>> _socketsByID =
			new Dictionary<string, List<GenerationSocket>>();


		#endregion

		#region Publics
		/// <summary>
		/// Returns null both when the key is unknown and when its list is empty, so callers need
		/// only one null check.
		/// </summary>
		public List<GenerationSocket> GetListByCategory(string category)
		{
			List<GenerationSocket> list = null;

			if (this._socketsByCategory.TryGetValue(category, out list))
			{
				if (list != null && list.Count > 0)
				{
					return list;
				}
			}
			return null;
		}

		public List<GenerationSocket> GetListByID(string id)
		{
			List<GenerationSocket> list = null;

			if (this._socketsByID.TryGetValue(id, out list))
			{
				if (list != null && list.Count > 0)
				{
					return list;
				}
			}
			return null;
		}

		/// <summary>
		/// Null or empty keys are ignored. A key's list is created on first use. Sockets are
		/// appended in load order, and loading the same folder twice adds them twice.
		/// </summary>
		private void AddSocket(Dictionary<string, List<GenerationSocket>> dic, string key, GenerationSocket socket)
		{
			if (string.IsNullOrEmpty(key))
			{
				return;
			}

			List<GenerationSocket> tempList;
			dic.TryGetValue(key, out tempList);

			if (tempList == null)
			{
				tempList = new List<GenerationSocket>();
				dic[key] = tempList;
			}
			tempList.Add(socket);
		}


		/// <summary>
		/// used mainly by the editor for utility tasks using resourceloader
		/// </summary>
		/// <param name="folder"></param>
		public void LoadSockets(string folder)
		{
			if (string.IsNullOrEmpty(folder))
			{
				return;
			}

			// Inactive prefabs are skipped. A socket must have both a TypeID and a CategoryID to
			// be indexed in either dictionary.
			var socketPrefabs = ResourceLoader.LoadAll<GameObject>(folder);
			foreach (var socketPrefab in socketPrefabs)
			{
				if (!socketPrefab.activeSelf)
				{
					continue;
				}

				GenerationSocket socket = socketPrefab.GetComponent<GenerationSocket>();
				if (string.IsNullOrEmpty(socket.TypeID) || string.IsNullOrEmpty(socket.CategoryID))
				{
					continue;
				}

				if (!string.IsNullOrEmpty(socket.CategoryID))
				{
					AddSocket(this._socketsByCategory, socket.CategoryID, socket);
				}

				if (!string.IsNullOrEmpty(socket.TypeID))
				{
					AddSocket(this._socketsByID, socket.TypeID, socket);
				}
			}
		}

		/// <summary>
		/// Every socket in every listed category becomes one entry, added with the socket's
		/// Tickets. Unknown or empty categories and sockets whose target resolves to null are
		/// skipped. Example: category "a" holding sockets with 2 and 1 tickets yields two entries
		/// with 2 and 1 tickets. Listing "a" twice adds both again.
		/// </summary>
		public Lottery<DeckBasedLevelGenerator.SetInfo> GetSetInfoLotteryForCategories(List<string> categories, Func<GenerationSocket, GameObject> getTargetObject)
		{
			Lottery<DeckBasedLevelGenerator.SetInfo> lottery = new Lottery<DeckBasedLevelGenerator.SetInfo>();

			for (int i = 0; i < categories.Count; i++)
			{
				string category = categories[i];
				List<GenerationSocket> socketList = this.GetListByCategory(category);

				if (socketList == null || socketList.Count == 0)
				{
					continue;
				}

				for (int j = 0; j < socketList.Count; j++)
				{
					GenerationSocket socket = socketList[j];

					GameObject target = getTargetObject(socket);
					if (target == null)
					{
						Melbetix.Unity.Debug.DebugMelbetix.LogErrorFormat("No target object for socket: " + socket.name);
						continue;
					}

					var setInfo = new DeckBasedLevelGenerator.SetInfo()
					{
						Socket = socket,
						Set = GetOrCreateSet(target),
					};

					if (setInfo == null || setInfo.Set == null)
					{
						Melbetix.Unity.Debug.DebugMelbetix.LogErrorFormat("Could not create set for socket {0} and it's target {1}.", socket, target);
					}

					lottery.Add(setInfo, socket.Tickets);
				}
			}

			return lottery;
		}

		/// <summary>
		/// With no ObjectSet on the target, wraps the target in a new set with one entry of 1
		/// ticket. Otherwise it works on a clone of the existing set. Either way the set is
		/// parented under this object, and every call creates a new one.
		/// </summary>
		public ObjectSet GetOrCreateSet(GameObject go)
		{
			if (go == null)
				return null;

			var set = go.GetComponent<ObjectSet>();

			if (set == null)
			{
				set = new GameObject("_ObjectSet_" + go.name).AddComponent<ObjectSet>();
				set.Items.Add(new ObjectSet.TicketInfo() { Prefab = go, Tickets = 1 });
				set.transform.parent = transform;
			}
			else
			{
				set = Instantiate(set);
				set.name = "_ObjectSet_" + go.name;
				set.transform.parent = transform;
			}

			return set;
		}
		#endregion
	}
}
