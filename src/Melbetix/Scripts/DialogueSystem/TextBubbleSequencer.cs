/*
 * Drives a text bubble through a cutscene. Start hands this sequencer's stacks, formatting and
 * animator to the bubble and subscribes to TextBubbleEvent, and the first Update sends the bubble
 * an opening event. Each event that marks a finished line stops the talking animations. In
 * PlayAllDialogue mode it can also point the bubble at the next speaker's transform and animator.
 * Finally it advances _dialogueIndex, which EvaluateStack and HasAllDialogueFinished read to pick
 * the next line or to decide that the sequence is over.
 */
using System.Collections.Generic;
using System;
using Melbetix.SuperLucky.Events;
using Melbetix.SuperLucky.Gameplay;
using Melbetix.SuperLucky.QuestSystem;
using Melbetix.SuperLucky.Sequences;
using Melbetix.Unity.Debug;
using UnityEngine;
using Melbetix.Events;

namespace Melbetix.SuperLucky.DialogueSystem
{
	public class TextBubbleSequencer : Element
	{
		[HideInInspector]
		public TextBubble TextBubble;

		public SequencerType DialogueSequencerType = SequencerType.PlayAllDialogue;

		[HideInInspector]
		public List<SequencedDialogueInfo> SequencedDialogueInfos = new List<SequencedDialogueInfo>();

		public DialogueStack DialogueStack;

		public QuestStack QuestStack;

		public TextFormatting TextFormatting;

		public Animator DefaultAnimator;

		public enum SequencerType
		{
			PlayAllDialogue,
			RegularDialogueStack,
			RegularQuestStack
		}

		[Serializable]
		public class SequencedDialogueInfo
		{
			public string Term;
			public Transform Transform;
			public Animator Animator;

			public SequencedDialogueInfo(string term, Transform transform, Animator animator)
			{
				Term = term;
				Transform = transform;
				Animator = animator;
			}
		}

		/// <summary>
		/// Lets Update send the opening TextBubbleEvent exactly once.
		/// </summary>
		private bool _isFirstUpdate = true;
		/// <summary>
		/// In PlayAllDialogue mode this indexes SequencedDialogueInfos. In the stack modes it only
		/// counts how many lines have finished.
		/// </summary>
		private int _dialogueIndex = 0;

		private void Start()
		{
			Events.RegisterEventHandler<TextBubbleEvent>(OnTextBubbleEvent);
			
			// Falls back to a TextBubble on the same object when none was assigned.
			if (TextBubble == null)
				TextBubble = GetComponent<TextBubble>();

			if (TextBubble != null)
			{
				TextBubble.BubbleInteractionInteractionType = TextBubble.TextBubbleInteractionType.Cutscene;

				if (DialogueStack != null)
				{
					TextBubble.DialogueStack = DialogueStack;
				}

				if (QuestStack != null)
				{
					TextBubble.QuestStack = QuestStack;
				}

				if (TextFormatting != null)
				{
					TextBubble.TextFormatting = TextFormatting;
				}

				if (DefaultAnimator != null)
				{
					TextBubble.Animator = DefaultAnimator;
				}
			}
			else
			{
				DebugMelbetix.LogError("ERROR - Text bubble cutscene is missing: Text Bubble Component");
			}
		}

		private void OnTextBubbleEvent(TextBubbleEvent e)
		{
			e.Accept();

			// Events that don't mark a line as finished are accepted but otherwise ignored.
			if (!e.IsSingleDialogueCompleted)
				return;
			
			StopAllTalking();
			
			switch (DialogueSequencerType)
			{
				case SequencerType.PlayAllDialogue:
					SequencedDialogueInfo sequencedDialogueInfo;
					int index = 0;
					// The finished event's NextDialogueTerm picks the next speaker. A term not
					// found in SequencedDialogueInfos leaves the transform and animator unchanged.
					if (TryGetDialogueInSequence(e.NextDialogueTerm, out index, out sequencedDialogueInfo))
					{
						// Only speakers with a transform send the bubble an event carrying it. The
						// animator is switched either way, even to null.
						if (sequencedDialogueInfo.Transform != null)
						{
							TextBubble.SendEvent(new TextBubbleEvent(this, false, string.Empty, true, sequencedDialogueInfo.Transform));
						}

						TextBubble.Animator = sequencedDialogueInfo.Animator;
					}
					break;
			}

			// Advances the index for every sequencer type, not only PlayAllDialogue.
			QueueNextDialogue();
		}

		private void Update()
		{
			if (_isFirstUpdate)
			{
				TextBubble.SendEvent(new TextBubbleEvent(this, false, string.Empty, false));
				_isFirstUpdate = false;
			}
		}

		/// <summary>
		/// Linear search by exact term. On a miss, existsIndex is 0, the same as a match at the
		/// first entry, so check the return value.
		/// </summary>
		public bool TryGetDialogueInSequence(string term, out int existsIndex, out SequencedDialogueInfo outInfo)
		{
			outInfo = null;
			existsIndex = 0;

			for (int i = 0; i < SequencedDialogueInfos.Count; i++)
			{
				var sequencedDialogueInfo = SequencedDialogueInfos[i];
				if (sequencedDialogueInfo.Term == term)
				{
					outInfo = sequencedDialogueInfo;
					existsIndex = i;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Compares the term against each DefaultDialogueLine in the bubble's DialogueStack.
		/// </summary>
		public bool TryGetDialogueInStack(string term)
		{
			foreach (var stackInfo in TextBubble.DialogueStack.Dialogues)
			{
				if (stackInfo.DefaultDialogueLine == term)
				{
					return true;
				}
			}
			return false;
		}

		public bool HasAllDialogueFinished()
		{
			switch (DialogueSequencerType)
			{
				case SequencerType.PlayAllDialogue:
					// With three sequenced entries, the sequence counts as finished once
					// _dialogueIndex reaches 3, that is, after three lines have been queued.
					return _dialogueIndex >= SequencedDialogueInfos.Count;
			}
			// The stack modes count as finished after a single line has been queued.
			return _dialogueIndex > 0;
		}

		public string EvaluateStack()
		{
			string result = string.Empty;

			switch (DialogueSequencerType)
			{
				case SequencerType.PlayAllDialogue:
					// Once the index passes the end of the list, the empty string is returned.
					if (SequencedDialogueInfos != null && _dialogueIndex < SequencedDialogueInfos.Count)
					{
						result = SequencedDialogueInfos[_dialogueIndex].Term;
					}
					break;

				case SequencerType.RegularQuestStack:
					if (QuestStack != null)
					{
						var topQuest = QuestStack.GetTopValidQuest();
						if (topQuest != null)
						{
							// As a side effect, the chosen quest becomes the bubble's
							// ActiveQuestPresentation.
							TextBubble.ActiveQuestPresentation = topQuest;
							result = topQuest.GetCurrentDialogue();
						}
					}
					break;

				case SequencerType.RegularDialogueStack:
					result = DialogueStack.EvaluateStack();
					break;
			}
			return result;
		}

		public void QueueNextDialogue()
		{
			_dialogueIndex++;
		}

		/// <summary>
		/// Stops the talking animations and rewinds to the first line, so the sequence can start
		/// over.
		/// </summary>
		public void ExitTalkingState()
		{
			StopAllTalking();

			_dialogueIndex = 0;
		}

		/// <summary>
		/// Fires NotTalkingTrigger on every sequenced speaker's animator and skips entries without
		/// one.
		/// </summary>
		private void StopAllTalking()
		{
			// Stop talking animations
			foreach (var sequencedDialogueInfo in SequencedDialogueInfos)
			{
				if (sequencedDialogueInfo.Animator != null)
				{
					sequencedDialogueInfo.Animator.SetTrigger(TextBubble.NotTalkingTrigger);
				}
			}
		}
	}
}
