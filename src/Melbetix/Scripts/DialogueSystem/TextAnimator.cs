/*
 * Animates parts of a TextMeshPro text by moving their character vertices each frame.
 * StartAnimations records the current text and queues effects. Update then runs every effect's
 * wave animations, and the first text change clears them all. Wave animations share one mesh
 * rebuild per frame and then add cosine offsets to the four vertices of each visible character in
 * the effect's range.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Melbetix.SuperLucky.DialogueSystem
{
	public class TextAnimator : MonoBehaviour
	{
		private bool _editorStarted;
		private string _textMeshProTextOnStart;
		public TextMeshPro TextMeshPro;
		private List<TextEffect> _textEffects = new List<TextEffect>();
		/// <summary>
		/// Reset at the start of each UpdateAnimations pass so ForceMeshUpdate runs at most once
		/// per frame even with several wave effects.
		/// </summary>
		private bool _meshUpdatedThisFrame;

		private void Start()
		{
			if (TextMeshPro == null)
				TextMeshPro = GetComponent<TextMeshPro>();
		}

		private void Update()
		{
			UpdateAnimations();
		}

		public void StartAnimations(List<TextEffect> textEffects)
		{
			_textMeshProTextOnStart = TextMeshPro.text;

			// Appends rather than replaces, so earlier effects keep running until StopAnimations
			// or a text change.
			for (int i = 0; i < textEffects.Count; i++)
			{
				_textEffects.Add(textEffects[i]);
			}
		}

		public void StopAnimations()
		{
			_textEffects.Clear();
		}

		private void UpdateAnimations()
		{
			_meshUpdatedThisFrame = false;

			for (int i = 0; i < _textEffects.Count; i++)
			{
				var textEffect = _textEffects[i];

				if (_textMeshProTextOnStart != TextMeshPro.text)
				{
					_textEffects.Clear();
					break;
				}

				foreach (var textAnimation in textEffect.TextAnimations)
				{
					if (textAnimation == null)
						continue;

					switch (textAnimation.Type)
					{
						case TextAnimation.TextAnimationType.None:
							continue;

						case TextAnimation.TextAnimationType.Wave:
							UpdateWaveAnimation(textEffect.TextToEffect, textEffect.StartIndex, textAnimation);
							continue;
					}
				}
			}
		}

		void UpdateWaveAnimation(string keyword, int startIndex, TextAnimation textAnimation)
		{
			if (TextMeshPro != null)
			{
				if (!_meshUpdatedThisFrame)
				{
					// Rebuilding restores the vertices to their rest positions, so offsets don't
					// pile up from frame to frame.
					TextMeshPro.ForceMeshUpdate();
					_meshUpdatedThisFrame = true;
				}

				Vector3[] vertices = TextMeshPro.mesh.vertices;

				int endIndex = startIndex + keyword.Length;
				// Example: startIndex 3 and keyword length 4 give endIndex 7, so characterInfo
				// must hold more than 7 entries or the effect is skipped this frame.
				if (endIndex >= TextMeshPro.textInfo.characterInfo.Length) return;
				
				for (int j = startIndex; j < endIndex; j++)
				{
					var charInfo = TextMeshPro.textInfo.characterInfo[j];

					// Characters such as spaces have no visible quad to move.
					if (!charInfo.isVisible)
						continue;

					int vertexIndex = charInfo.vertexIndex;

					ApplyWaveTransformation(vertices, vertexIndex, j, textAnimation);
				}

				// The written-back array is what carries the offsets, since Unity's mesh.vertices
				// getter returns a copy.
				TextMeshPro.mesh.vertices = vertices;
				TextMeshPro.gameObject.hideFlags = HideFlags.HideAndDontSave;
				TextMeshPro.hideFlags = HideFlags.HideAndDontSave;
			}
		}

		private void ApplyWaveTransformation(Vector3[] vertices, int vertexIndex, int characterIndex, TextAnimation textAnimation)
		{
			int reversed = (textAnimation.ReverseWaveDirection) ? 1 : -1;
			// Offset is Intensity/100 times a cosine, so Intensity 10 peaks at ±0.1 units. Each
			// character's phase is shifted by 0.1 × Period × Speed radians times its index. The
			// sign of that shift comes from ReverseWaveDirection.
			float arcOffsetAmount = textAnimation.Intensity * 0.01f * Mathf.Cos((Time.realtimeSinceStartup + reversed * characterIndex * 0.1f * textAnimation.Period) * textAnimation.Speed + Mathf.Deg2Rad * textAnimation.PeriodOffset);
			float arcSecondaryOffsetAmount = textAnimation.SecondaryIntensity * 0.01f * Mathf.Cos((Time.realtimeSinceStartup + reversed * characterIndex * 0.1f * textAnimation.SecondaryPeriod) * textAnimation.SecondarySpeed + Mathf.Deg2Rad * textAnimation.SecondaryPeriodOffset);
			ApplyOffsetToVertices(vertices, vertexIndex, textAnimation.PrimaryAxis, arcOffsetAmount);
			ApplyOffsetToVertices(vertices, vertexIndex, textAnimation.SecondaryAxis, arcSecondaryOffsetAmount);
		}

		private void ApplyOffsetToVertices(Vector3[] vertices, int vertexIndex, TextAnimation.AnimationAxis axis, float offset)
		{
			// Each character quad is four consecutive vertices from vertexIndex, and a quad that
			// doesn't fully fit is left unmoved.
			if ((vertexIndex + 3) >= vertices.Length)
				return;
			
			switch (axis)
			{
				case TextAnimation.AnimationAxis.X:
					vertices[vertexIndex].x += offset;
					vertices[vertexIndex + 1].x += offset;
					vertices[vertexIndex + 2].x += offset;
					vertices[vertexIndex + 3].x += offset;
					break;
				case TextAnimation.AnimationAxis.Y:
					vertices[vertexIndex].y += offset;
					vertices[vertexIndex + 1].y += offset;
					vertices[vertexIndex + 2].y += offset;
					vertices[vertexIndex + 3].y += offset;
					break;
				case TextAnimation.AnimationAxis.Z:
					vertices[vertexIndex].z += offset;
					vertices[vertexIndex + 1].z += offset;
					vertices[vertexIndex + 2].z += offset;
					vertices[vertexIndex + 3].z += offset;
					break;
			}
		}
	}
}
