/*
 * Keeps the player's head, body, feet and cape skinned meshes and any bone-attached extra objects
 * in line with the costumes held by PlayerCostumeManager. Start applies the current head and body
 * costumes, and the static change event reapplies whichever costume changes after that.
 * ApplyCostume sets the costume's mode, then picks the head or body path by runtime type. Each
 * path swaps meshes onto the existing renderers and rebuilds that slot's attachment list. Head and
 * body attachments are tracked in separate lists, so changing one slot leaves the other slot's
 * attachments in place.
 */
using System.Collections.Generic;
using Melbetix.SuperLucky.Camera;
using Melbetix.SuperLucky.Effects;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.Unity.Debug;
using Melbetix.Unity.Events;
using UnityEngine;
using UnityEngine.Rendering;

namespace Melbetix.SuperLucky.Player
{
	public class PlayerCostumeSwapper : MonoBehaviour
	{
		[Header("Scene / Prefab Hierarchy Reference")]
		[SerializeField]
		private SkinnedMeshRenderer _headLuckyMeshPrefabComponent;
		[SerializeField]
		private SkinnedMeshRenderer _bodyLuckyMeshPrefabComponent;
		[SerializeField]
		private SkinnedMeshRenderer _feetLuckyMeshPrefabComponent;
		[SerializeField]
		private SkinnedMeshRenderer _capeLuckyMeshPrefabComponent;

		/// <summary>
		/// Objects created for the current head costume; they are destroyed and replaced on each
		/// head swap.
		/// </summary>
		private List<GameObject> _activeAttachmentsHead = new List<GameObject>();
		private List<GameObject> _activeAttachmentsBody = new List<GameObject>();

		private void Awake()
		{
			// The event is static, so the handler is removed again in OnDestroy to stop calls from
			// reaching this component once it is destroyed.
			PlayerCostumeManager.OnActiveCostumeChanged += OnActiveCostumeChanged;
		}

		private void OnDestroy()
		{
			PlayerCostumeManager.OnActiveCostumeChanged -= OnActiveCostumeChanged;
		}

		private void Start()
		{
			ApplyCostume(PlayerCostumeManager.Instance.ActiveCostumeHead);
			ApplyCostume(PlayerCostumeManager.Instance.ActiveCostumeBody);
		}

		public void ApplyCostume(PlayerCostume newCostume, bool uiMode = false)
		{
			// The mode is set before the type checks, so a costume that is neither head nor body
			// only has its mode changed.
			newCostume.SwitchMode((uiMode) ? PlayerCostume.Mode.UI : PlayerCostume.Mode.Default);

			var headCostume = newCostume as PlayerCostumeHead;
			if (null != headCostume)
			{
				ApplyHeadCostume(headCostume);
			}

			var bodyCostume = newCostume as PlayerCostumeBody;
			if (null != bodyCostume)
			{
				ApplyBodyCostume(bodyCostume);
			}
		}

		private void ApplyHeadCostume(PlayerCostumeHead headCostume)
		{
			if (null != headCostume.Head)
			{
				SwapAndRepairSkinnedMeshInstance(_headLuckyMeshPrefabComponent, headCostume.Head);
			}
			else
			{
				// A costume without a head mesh hides the head renderer instead of leaving the
				// previous mesh visible.
				SwapAndRepairSkinnedMeshInstance(_headLuckyMeshPrefabComponent, null);
			}
			SwapAttachments(ref _activeAttachmentsHead, headCostume);
		}

		private void ApplyBodyCostume(PlayerCostumeBody bodyCostume)
		{
			if (null != bodyCostume.Body)
			{
				SwapAndRepairSkinnedMeshInstance(_bodyLuckyMeshPrefabComponent, bodyCostume.Body);
			}
			else
			{
				SwapAndRepairSkinnedMeshInstance(_bodyLuckyMeshPrefabComponent, null);
			}
			if (null != bodyCostume.Feet)
			{
				SwapAndRepairSkinnedMeshInstance(_feetLuckyMeshPrefabComponent, bodyCostume.Feet);
			}
			else
			{
				SwapAndRepairSkinnedMeshInstance(_feetLuckyMeshPrefabComponent, null);
			}
			if (null != bodyCostume.Cape)
			{
				SwapAndRepairSkinnedMeshInstance(_capeLuckyMeshPrefabComponent, bodyCostume.Cape);
			}
			else
			{
				SwapAndRepairSkinnedMeshInstance(_capeLuckyMeshPrefabComponent, null);
			}
			SwapAttachments(ref _activeAttachmentsBody, bodyCostume);
		}

		private void SwapAttachments(ref List<GameObject> activeAttachments, PlayerCostume costume)
		{
			// Old attachments are destroyed first, so applying the same costume again does not
			// stack duplicates.
			activeAttachments.ForEach(Destroy);
			activeAttachments.Clear();

			if (null == costume.Attachments)
				return;

			for (int i = 0; i < costume.Attachments.Length; ++i)
			{
				var att = costume.Attachments[i];
				// Bad entries are logged and skipped, so one corrupt attachment does not stop the
				// rest from being attached.
				if (null == att.MeshRenderer)
				{
					DebugMelbetix.LogError("Attachment is corrupt and has no renderer, skipping");
					continue;
				}
				var bone = HelperFunctions.FindChildObject(transform, att.BoneName);
				if (null == bone)
				{
					DebugMelbetix.LogErrorFormat("Bone {0} not found on Player, skipping", att.BoneName);
					continue;
				}
				// The object is parented to the found bone and zeroed locally, so it sits on that
				// bone and follows its animation.
				var obj = Instantiate(att.MeshRenderer, bone);
				activeAttachments.Add(obj);
				obj.layer = LayerMask.NameToLayer("Player");
				obj.transform.localPosition = Vector3.zero;
				obj.transform.localRotation = Quaternion.identity;
				// CharShadow is added only if it is missing, and the renderer's own shadow casting
				// is switched off.
				HelperFunctions.EnsureComponent<CharShadow>(obj);
				var renderer = obj.GetComponent<Renderer>();
				if (null != renderer)
				{
					renderer.shadowCastingMode = ShadowCastingMode.Off;
				}
			}
		}

		private void SwapAndRepairSkinnedMeshInstance(
			SkinnedMeshRenderer existingComponentMeshRenderer,
			SkinnedMeshRenderer newlySwappedMeshRenderer)
		{
			// A null replacement hides the slot, but the renderer object is kept so a later
			// costume can turn it back on.
			if (null == newlySwappedMeshRenderer)
			{
				existingComponentMeshRenderer.gameObject.SetActive(false);
				return;
			}
			existingComponentMeshRenderer.gameObject.SetActive(true);
			// The player's own renderer is reused and only its mesh and materials are replaced.
			// The repair call takes the costume's renderer as source and the player's renderer as
			// target.
			existingComponentMeshRenderer.sharedMesh = newlySwappedMeshRenderer.sharedMesh;

			Unity.Utility.AnimationUtility.RepairPlayerSkinnedMesh(
				newlySwappedMeshRenderer,
				existingComponentMeshRenderer);

			existingComponentMeshRenderer.sharedMaterials = newlySwappedMeshRenderer.sharedMaterials;
		}

		private void OnActiveCostumeChanged(PlayerCostume newcostume)
		{
			ApplyCostume(newcostume);
		}
	}
}
