/*
 * Runs one speech bubble through its dialogue. A TextBubbleEvent on the body's event node opens
 * it, EvaluateNext picks the line, and ShowLine localizes and formats that line. Update then
 * reveals the line through maxVisibleCharacters, and in cutscene mode it calls Advance after
 * HoldTime. Advance sends a completed TextBubbleEvent that names the next sequenced term, then
 * opens the next line until the sequencer reports that all dialogue has finished.
 */
using System.Collections.Generic;
using I2.Loc;
using Melbetix.Events;
using Melbetix.SuperLucky.Events;
using TMPro;
using UnityEngine;

namespace Melbetix.SuperLucky.DialogueSystem
{
	/// <summary>
	/// Speech bubble: shows the localized, formatted line that its sequencer (or dialogue/quest stack) gives it,
	/// writes it out letter by letter, and after a pause (or on Advance) reports the line done and shows the next.
	/// </summary>
	public class TextBubble : Element
	{
		public enum TextBubbleInteractionType
		{
			Interact,
			Proximity,
			Cutscene
		}

		public string NotTalkingTrigger = "NotTalking";
		public string TalkingTrigger = "Talking";

		/// <summary>
		/// Only Cutscene changes behaviour here: it makes Update advance on its own once the line
		/// is written and held.
		/// </summary>
		public TextBubbleInteractionType BubbleInteractionInteractionType = TextBubbleInteractionType.Interact;
		public DialogueStack DialogueStack;
		public QuestStack QuestStack;
		public TextFormatting TextFormatting;
		public Animator Animator;
		public QuestStack.QuestPresentation ActiveQuestPresentation;

		public TMP_Text Text;
		public TextAnimator TextAnimator;
		public Vector3 MoveOffset = Vector3.up * 2f;
		[Tooltip("Letters written per second.")]
		public float RolloutSpeed = 30f;
		[Tooltip("Seconds a written-out line stays before a cutscene bubble moves on.")]
		public float HoldTime = 1.5f;

		private TextBubbleSequencer _sequencer;
		private string _currentTerm;
		private string _fullText = string.Empty;
		/// <summary>
		/// This is a fractional count, so slow speeds still add up across frames; it is truncated
		/// when applied to the text.
		/// </summary>
		private float _shownLetters;
		private float _heldFor;

		public bool IsOpen { get; private set; }
		public string CurrentTerm { get { return _currentTerm; } }
		public bool IsLineWritten { get { return IsOpen && _shownLetters >= _fullText.Length; } }

		private void Awake()
		{
			Events.RegisterEventHandler<TextBubbleEvent>(OnTextBubbleEvent);
		}

		private void OnTextBubbleEvent(TextBubbleEvent e)
		{
			if (e.IsMoveEvent)
			{
				if (e.MoveToTransform != null)
					transform.position = e.MoveToTransform.position + MoveOffset;
				return;
			}
			// A completion event, including the one Advance sends to this bubble, is ignored. So
			// is a new request while a line is open.
			if (e.IsSingleDialogueCompleted || IsOpen)
				return;
			// This is null when the event comes from anything but a TextBubbleSequencer, and then
			// later lookups fall to the stacks.
			_sequencer = e.SourceComponent as TextBubbleSequencer;
			ShowLine(EvaluateNext());
		}

		/// <summary>
		/// A sequencer wins outright, then the first quest with met prerequisites and non-empty
		/// dialogue, then the dialogue stack. An empty result closes the bubble.
		/// </summary>
		string EvaluateNext()
		{
			if (_sequencer != null)
				return _sequencer.EvaluateStack();
			if (QuestStack != null)
			{
				ActiveQuestPresentation = QuestStack.GetTopValidQuest();
				if (ActiveQuestPresentation != null)
					return ActiveQuestPresentation.GetCurrentDialogue();
			}
			return DialogueStack != null ? DialogueStack.EvaluateStack() : string.Empty;
		}

		void ShowLine(string term)
		{
			_currentTerm = term;
			IsOpen = !string.IsNullOrEmpty(term);
			if (TextAnimator != null)
				TextAnimator.StopAnimations();
			if (!IsOpen)
			{
				_fullText = string.Empty;
				if (Text != null)
					Text.text = string.Empty;
				return;
			}
			string translation;
			// An untranslated term is shown as written.
			if (!LocalizationManager.TryGetTermTranslation(term, out translation))
				translation = term;
			List<TextEffect> effects;
			_fullText = TextFormatting.EvaluateFormatting(translation, 0, TextFormatting, out effects);
			_shownLetters = 0f;
			_heldFor = 0f;
			if (Text != null)
			{
				Text.text = _fullText;
				Text.maxVisibleCharacters = 0;
			}
			if (TextAnimator != null)
				TextAnimator.StartAnimations(effects);
			if (Animator != null)
				Animator.SetTrigger(TalkingTrigger);
		}

		// The player (or the cutscene timer) moves on: finish writing first, else close the line and show the next.
		public void Advance()
		{
			if (!IsOpen)
				return;
			if (!IsLineWritten)
			{
				// The first call only completes the rollout, and Update shows the full text next
				// frame. A second call closes the line.
				_shownLetters = _fullText.Length;
				return;
			}
			string next = string.Empty;
			int index;
			TextBubbleSequencer.SequencedDialogueInfo info;
			// The next term is the entry after the current one, or empty when the current term is
			// last or not in the sequence.
			if (_sequencer != null && _sequencer.TryGetDialogueInSequence(_currentTerm, out index, out info) && index + 1 < _sequencer.SequencedDialogueInfos.Count)
				next = _sequencer.SequencedDialogueInfos[index + 1].Term;
			IsOpen = false;
			(_sequencer != null ? (Component)_sequencer : this).SendEvent(new TextBubbleEvent(this, true, next));
			if (_sequencer != null && !_sequencer.HasAllDialogueFinished())
				ShowLine(EvaluateNext());
			else
				ShowLine(string.Empty);
		}

		private void Update()
		{
			if (!IsOpen)
				return;
			if (Text != null)
				Text.maxVisibleCharacters = (int)_shownLetters;
			if (!IsLineWritten)
			{
				_shownLetters = Mathf.Min(_fullText.Length, _shownLetters + RolloutSpeed * Time.deltaTime);
				return;
			}
			if (BubbleInteractionInteractionType == TextBubbleInteractionType.Cutscene)
			{
				_heldFor += Time.deltaTime;
				if (_heldFor >= HoldTime)
					Advance();
			}
		}
	}
}
