/*
 * Shows Score.CurrentScore as a four-digit number that counts toward each new value over
 * CatchUpDuration seconds, optionally measured from the score read at Start.
 */
using Melbetix.SuperLucky.Effects;
using TMPro;
using UnityEngine;


public class UIScoreBoard : MonoBehaviour
{
	public bool SubtractInitialNumber;
	public TextMeshPro Text;
	public float CatchUpDuration = 1.0f;

	private int _initialNumber;
	private int _displayedScore;
	private int _catchUpScore;
	private int _lastKnownScore;
	private float _progress;

	private void Start()
	{
		if (SubtractInitialNumber)
		{
			_initialNumber = Score.CurrentScore;
		}
	}

	private void Update()
	{
		var currentScore = Score.CurrentScore - _initialNumber;
		if (currentScore != _lastKnownScore)
		{
			// Restarting from the displayed value keeps a mid-count change smooth.
			_catchUpScore = _displayedScore;
			_lastKnownScore = currentScore;
			_progress = 0;
		}
		_progress += Time.deltaTime / CatchUpDuration;
		// Lerp clamps progress at 1. For example, counting from 100 to 200 with a duration of 1
		// shows 150 after half a second.
		_displayedScore = Mathf.RoundToInt(Mathf.Lerp(_catchUpScore, _lastKnownScore, _progress));
        Text.text = string.Format("{0:0000}", _displayedScore);
	}
}
