/*
 * Reveals FullText into a TextMeshPro at CharacterFillRate characters per second. Assigning a
 * different FullText, or enabling the component, resets progress. The first advancing Update fires
 * the shared trigger and audio event once. Reaching the end enables ToEnableOnComplete, while Skip
 * jumps to the full text without enabling it.
 */
using Melbetix.Unity.Events;
using Melbetix.Unity.Audio;
using UnityEngine;
using TMPro;

public class SelfWritingText : Element
{ 	
	
	public TextMeshPro Text;

	[Melbetix.SuperLucky.EditorHelpers.SharedTrigger( VisualLinkType.Trigger, true )]
	public string SharedTriggerOnStart;
	
	public float CharacterFillRate = 2;
	public string AudioEventOnStart;
	public string FullText
	{
		get
		{
			return _fullText;
		}

		set
		{
			if (_fullText != value)
			{
				_fullText = value;
				OnTextChanged();
			}
		}
	}

	public SelfWritingText ToEnableOnComplete;
	string _fullText;
	
	private float _currentCharacters;
	private bool _complete;
	private bool _started;
	
	public string CurrentText { get; private set; }

	public bool IsComplete { get { return _complete; } }

	public void ClearText()
	{
		if ( Text != null )
		{
			Text.text = string.Empty;
		}
	}

	void OnEnable()
	{
		OnTextChanged();
	}

	void OnDisable()
	{
		ClearText();
	}
	
	void Update()
	{
		// A null text counts as complete, so nothing fires and nothing is written.
		if(_fullText == null)
		{
			_complete = true;
		}
		
		if(_complete == true)
		{
			return;
		}

		CheckStart();

		_currentCharacters += CharacterFillRate * Time.deltaTime;

		RefreshText();

		// Example: 12 characters at rate 2 complete after about 6 seconds. RefreshText has already
		// clamped the substring to the text's length.
		if(_currentCharacters >= _fullText.Length)
		{
			_complete = true;

			if ( ToEnableOnComplete != null )
			{
				ToEnableOnComplete.enabled = true;
			}
		}
	}

	private void CheckStart()
	{
		if ( _started == false )
        {
            _started = true;
			SharedTrigger.Send( this, SharedTriggerOnStart, gameObject, ClockworkTriggerType.Manual );

			MelbetixAudio.PostEvent( AudioEventOnStart, null );
		}
	}

    public void Skip()
    {
        // Enabling comes first because, on a disabled component, OnEnable resets progress through
        // OnTextChanged. The next two lines then overwrite that reset.
        enabled = true;
        _currentCharacters = FullText != null ? FullText.Length : 0;
        _complete = true;

		CheckStart();
		RefreshText();
    }

	void RefreshText()
	{
        // Fractional progress is truncated, so 3.7 shows 3 characters.
        int chars = (int)_currentCharacters;

        if (!string.IsNullOrEmpty(FullText))
        {
            chars = Mathf.Min(chars, FullText.Length);
        }
        else
        {
            chars = 0;
        }

        string text = chars != 0 ? FullText.Substring(0, chars) : string.Empty;

        // The TextMeshPro is assigned only when the visible string changes.
        if (CurrentText != text)
        {
            CurrentText = text;

            if (Text != null)
            {
                Text.text = text;
            }
        }
	}

	void OnTextChanged()
	{
		_currentCharacters = 0;
		_complete = false;
		_started = false;
		RefreshText();
	}
    
    void OnDrawGizmos()
    {
		VisualLinkManager.DrawOutputTrigger( SharedTriggerOnStart, this );
    }
}
