/*
 * Saves and loads byte data through Steam Remote Storage, one operation at a time. The _data field
 * doubles as a busy flag: while it is non-null, Read and Write refuse to start, and the completion
 * handlers clear it. Initialize, run once Steam is up, creates the call results that route async
 * completions back to this object. Read stores the caller's callback, and the read completion
 * handler later calls it on the main thread with a MemoryStream over the buffer, or with null on
 * failure.
 */
using System;
using System.IO;
using System.Threading;
using UnityEngine;
using Steamworks;
using Melbetix.Unity.Debug;
using Melbetix.Unity.Utility;

namespace Melbetix.SuperLucky.Storage.Steam
{
	public class SteamStorageManager : IStorageManager
	{
		#region Private Data Members
		/// <summary>
		/// Read buffer and busy marker in one: non-null while a read or write is pending, and reset
		/// to null when that operation finishes or fails.
		/// </summary>
		private byte[] _data;

		private SteamAPICall_t _fileReadAsyncHandle;
		private CallResult<RemoteStorageFileWriteAsyncComplete_t> OnRemoteStorageFileWriteAsyncCompleteCallResult;
		private CallResult<RemoteStorageFileReadAsyncComplete_t> OnRemoteStorageFileReadAsyncCompleteCallResult;

		private InitializationState _state;

        /// <summary>
        /// Caller's callback, held from Read until the read completion handler can deliver the
        /// result.
        /// </summary>
        private Action<Stream> _readAsyncCallback;

		#endregion

		#region SteamStorageManager functions
		public SteamStorageManager()
		{
		}
		#endregion

		#region Read/Write Functions
		/// <summary>
		/// Keys map to remote file names by appending ".dat", so "SaveFile" becomes "SaveFile.dat".
		/// </summary>
		string GetFilePath(string key)
		{
			return key + ".dat";
		}

		/// <summary>
		/// The callback gets null when the manager is busy, Steam is not initialized, the file is
		/// empty or missing, or the request fails; otherwise the result arrives later through
		/// OnRemoteStorageFileReadAsyncComplete.
		/// </summary>
		public void Read(string key, Action<System.IO.Stream> callback)
		{
			string filePath = GetFilePath(key);
			if (callback == null)
			{
				DebugMelbetix.LogError("null callback not supported, ignoring");
				return;
			}

			if (_data != null)
			{
				DebugMelbetix.LogError("read already in progress, ignoring");
				callback(null);
				return;
			}

			if (!SteamManager.Initialized)
			{
				callback(null);
				return;
			}

			int fileSize = SteamRemoteStorage.GetFileSize(filePath);
			if (fileSize == 0)
			{
				_data = null;
				callback(null);     // don't log error, we may be reading a file that doesn't exist yet (ie new save)
				return;
			}

			try
			{
				// The buffer is sized to the whole file before the request so the completion
				// handler can copy into it; allocating it also marks the manager busy.
				_data = new byte[fileSize];
				_fileReadAsyncHandle = SteamRemoteStorage.FileReadAsync(filePath, 0, (uint)fileSize);
				if (_fileReadAsyncHandle == SteamAPICall_t.Invalid)
				{
					DebugMelbetix.LogError("Failed to read file, returned SteamAPICall_t.Invalid");
					_data = null;
					callback(null);
					return;
				}
				OnRemoteStorageFileReadAsyncCompleteCallResult.Set(_fileReadAsyncHandle);

                _readAsyncCallback = callback;
			}
			catch (Exception)
			{
				_data = null;
				callback(null);
			}
		}

		/// <summary>
		/// The caller gets no result. The call is dropped when Steam is down or another operation
		/// is pending; otherwise the stream is copied and the async write is started on a pool
		/// thread.
		/// </summary>
		public void Write(string key, Stream stream)
		{
			string filePath = GetFilePath (key);
			if (!SteamManager.Initialized)
			{
				return;
			}
			if (_data != null)      // for now, just don't bother saving if another save is already in progress
			{
				return;
			}

			// A zero-length array is enough to be non-null, so a second Write or a Read arriving
			// before the pool thread runs is turned away.
			_data = new byte[0];      // mark a save as in progress before handing off to the pool thread
			ThreadPool.QueueUserWorkItem(delegate (object someTask)
			{
				
				try
				{
					SteamRemoteStorage.FileDelete(filePath);

					// The buffer must stay referenced until the write finishes, since
					// FileWriteAsync sends these bytes; the completion handler then drops it.
					_data = new byte[stream.Length];
					stream.Read(_data, 0, (int)stream.Length);

					SteamAPICall_t handle = SteamRemoteStorage.FileWriteAsync(filePath, _data, (uint)_data.Length);
					if (handle == SteamAPICall_t.Invalid)
					{
						DebugMelbetix.LogError(string.Format("SteamStorageManager::Write failed for file {0} with {1} bytes of data", filePath, stream.Length));
						_data = null;
					}
					else
					{
						// Async function, callback will fire later on
						OnRemoteStorageFileWriteAsyncCompleteCallResult.Set(handle);
					}
				}
				catch (Exception)
				{
					_data = null;
				}

			});
		}
		#endregion

		#region IStorageManager functions
		/// <summary>
		/// Returns the initialization state.
		/// </summary>
		/// <returns>The state.</returns>
		public InitializationState GetState()
		{
			return _state;
		}
		/// <summary>
		/// Initializes the storage manager.
		/// </summary>
		public void Initialize()
		{
			if (SteamManager.Initialized)
			{
				OnRemoteStorageFileWriteAsyncCompleteCallResult = CallResult<RemoteStorageFileWriteAsyncComplete_t>.Create(OnRemoteStorageFileWriteAsyncComplete);
				OnRemoteStorageFileReadAsyncCompleteCallResult = CallResult<RemoteStorageFileReadAsyncComplete_t>.Create(OnRemoteStorageFileReadAsyncComplete);

				_state = InitializationState.Initialized;
			}
		}
		/// <summary>
		/// Deletes the save file.
		/// </summary>
		public void DeleteSave ()
		{
			string filePath = GetFilePath ("SaveFile");
			if (SteamManager.Initialized)
			{
				SteamRemoteStorage.FileDelete (filePath);
			}
		}
		#endregion

		#region signal handling
		/// <summary>
		/// Work moves to the main thread before touching _data or the stored callback. Any result
		/// other than OK, or a failed FileReadAsyncComplete copy, yields null.
		/// </summary>
		void OnRemoteStorageFileReadAsyncComplete(RemoteStorageFileReadAsyncComplete_t pCallback, bool bIOFailure)
		{
			ThreadSafeCallback.RunOnMainThread(() =>
			{
				if (pCallback.m_eResult != EResult.k_EResultOK)
				{
					_data = null;
					_readAsyncCallback(null);
					return;
				}

				try
				{
					// Copies m_cubRead bytes of the finished request into the buffer allocated in
					// Read.
					bool success = SteamRemoteStorage.FileReadAsyncComplete(pCallback.m_hFileReadAsync, _data, pCallback.m_cubRead);

					if (!success)
					{
						_data = null;
						_readAsyncCallback(null);
						return;
					}

					_readAsyncCallback(new MemoryStream(_data));
				}
				catch (Exception)
				{
					_readAsyncCallback(null);
				}

                // Releases the busy marker on the success and exception paths; the failure
                // branches have already cleared it before returning.
                _data = null;
            });

		}

		/// <summary>
		/// Only the busy marker needs releasing; the write result is not inspected.
		/// </summary>
		void OnRemoteStorageFileWriteAsyncComplete(RemoteStorageFileWriteAsyncComplete_t pCallback, bool bIOFailure)
		{
			_data = null;
		}
		#endregion

		public void Unload()
		{

		}
	}
}
