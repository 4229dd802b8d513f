/*
 * Keeps the ocean material and every splash material on the same wave settings: speed, scale,
 * displacement, push, three tiling vectors and a wave texture. Start can first load these fields
 * from the ocean material's current values. It then writes them to all the materials. Update
 * writes them again each frame while that is enabled, so Inspector edits show up live.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace Melbetix.SuperLucky.Effects
{
	public class OceanController : MonoBehaviour
	{
		[SerializeField] private Material OceanMaterial;
		[SerializeField] private Material[] SplashMaterials;

		[SerializeField] private Texture _WaveTex;

		[SerializeField] private float _Speed = 2f;
		[SerializeField] private float _Scale = 4f;
		[SerializeField] private float _Disp = 2.5f;
		[SerializeField] private float _Push = -0.7f;
		[SerializeField] private Vector4 _Tiling1 = new Vector4(0.5f, 0.5f, +0.02f, +0.00f);
		[SerializeField] private Vector4 _Tiling2 = new Vector4(0.7f, 0.7f, +0.01f, +0.01f);
		[SerializeField] private Vector4 _Tiling3 = new Vector4(1.3f, 1.3f, +0.01f, +0.02f);

		/// <summary>
		/// When true, the values already on the ocean material replace the serialized defaults at
		/// Start. If there is no ocean material, the defaults below are used as they are.
		/// </summary>
		[SerializeField] private bool _getInitialValuesFromMaterial = true;
		/// <summary>
		/// When false, the materials are written only once, in Start.
		/// </summary>
		[SerializeField] private bool _updateEveryFrame = true;

		void Start()
		{
			if (_getInitialValuesFromMaterial && OceanMaterial != null)
			{
				_Speed = OceanMaterial.GetFloat ("_Speed");
				_Scale = OceanMaterial.GetFloat ("_Scale");
				_Disp = OceanMaterial.GetFloat ("_Disp");
				_Push = OceanMaterial.GetFloat ("_Push");
				_Tiling1 = OceanMaterial.GetVector ("_Tiling1");
				_Tiling2 = OceanMaterial.GetVector ("_Tiling2");
				_Tiling3 = OceanMaterial.GetVector ("_Tiling3");
				_WaveTex = OceanMaterial.GetTexture ("_WaveTex");
			}

			UpdateMaterials ();
		}

		private void UpdateMaterials ()
		{
			if (OceanMaterial != null)
				UpdateMaterial (OceanMaterial);
			
			for(int i = 0; i < SplashMaterials.Length; i++)
				UpdateMaterial (SplashMaterials [i]);
		}

		private void UpdateMaterial (Material material)
		{
			material.SetFloat ("_Speed", _Speed);
			material.SetFloat ("_Scale", _Scale);
			material.SetFloat ("_Disp", _Disp);
			material.SetFloat ("_Push", _Push);
			material.SetVector ("_Tiling1", _Tiling1);
			material.SetVector ("_Tiling2", _Tiling2);
			material.SetVector ("_Tiling3", _Tiling3);		
			material.SetTexture ("_WaveTex", _WaveTex);
		}

		void Update ()
		{
			if (_updateEveryFrame)
				UpdateMaterials ();
		}
	}
}
