using UnityEngine;
using Melbetix.SuperLucky.Effects;
using TMPro;

public class UIScalingTextDisplay : MonoBehaviour
{
    [System.Serializable]
    public class ScoreThresholdInfo
    {
        public int Score;
        public int MaxScore;
        public float MinBaseScale = 1;
        public float MaxBaseScale = 1;
        public Material ReplacementMaterial;
        public float BloopStartRatio = 1;
        public float BloopEndRatio = 1.2f;
        public float BloopDuration = 0.25f;
        public Color TopGradient = Color.white;
        public Color BottomGradient = Color.white;
        public string Effect;
        public bool ApplyGradient;
    }

    public bool ScaleTextOnChange;
    [SerializeField]
    private float _visibleDuration = 3.0f;
    [SerializeField]
    private bool _disablesAfterDuration = true;
    [SerializeField]
    private ScaleTo _scaleTo;
    [SerializeField]
    private TextMeshPro _textMesh;
    private string _displayText;

    public string Text
    {
        get { return _displayText; }
        set
        {
            if (_displayText != value ||
                _textMesh != null && _textMesh.text != value)
            {
                _displayText = value;
                UpdateText();
            }
        }
    }

    [SerializeField]
    private bool _onlyShowsAfterFirstSet;

    private float _lastDisplayTime;
    private bool _firstSet;
    [SerializeField]
    private System.Collections.Generic.List<ScoreThresholdInfo> _scoreVisualInfo = new System.Collections.Generic.List<ScoreThresholdInfo>();

    public void SetVisualsForScore(int score)
    {
        /*
         * Find the most recent score visual info that this score is higher than the threshold for.
         * If a threshold exists that is a better match, ignore it otherwise set it as the active threshold
         * This allows us to configure things like min/maxes to (for a range of scores) flare in
         * different ways and be guaranteed it will only flare once on the threshold (i.e. scoring
         * from 800 - 500 will set the visuals to both scores if we only search for if it's within
         * a bound instead of taking the highest scored visual that fits the current score
         * */
        ScoreThresholdInfo active = null;
        for (int i = 0; i < _scoreVisualInfo.Count; i++)
        {
            var check = _scoreVisualInfo[i];
            if (score < check.Score)
            {
                continue;
            }

            if (active != null && check.Score < active.Score)
            {
                continue;
            }

            active = check;
        }

        if (active != null)
        {
            ApplyScoreInfo(active, score);
        }
    }

    public void ApplyScoreInfo(ScoreThresholdInfo info, int score)
    {
        if (info.MinBaseScale > 0 && info.MaxBaseScale > 0)
        {
            /* lerp the base scale of the text based on the progress the score is between the two bounds this threshold is for */
            var lerpedValue = Mathf.Lerp(info.MinBaseScale, info.MaxBaseScale, (float)(score - info.Score) / (info.MaxScore - info.Score));

            transform.localScale = Vector3.one * lerpedValue;

            if (info.BloopStartRatio > 0 && info.BloopEndRatio > 0 && info.BloopDuration > 0)
            {
                ScaleTo.PlayTween(
                    transform, 
                    transform.localScale, 
                    info.BloopStartRatio, 
                    info.BloopEndRatio, 
                    info.BloopDuration, 
                    true, 
                    false, 
                    true);
            }
        }

        if (_textMesh != null)
        {
            if (info.ReplacementMaterial != null)
            {
                _textMesh.fontMaterial = info.ReplacementMaterial;
            }

            if (info.ApplyGradient)
            {
                var grad = _textMesh.colorGradient;
                grad.topLeft = grad.topRight = info.TopGradient;
                grad.bottomLeft = grad.bottomRight = info.BottomGradient;
                _textMesh.colorGradient = grad;
                _textMesh.enableVertexGradient = true;
            }
        }

        EffectUtil.PlayEffect(this, info.Effect, false, false);
    }

    public void UpdateText()
    {
        if (_firstSet == false && _onlyShowsAfterFirstSet)
        {
            _firstSet = true;
            _lastDisplayTime = float.MinValue;
        }
        else
        {
            _lastDisplayTime = Time.time;
            ToggleRenderers(true);
        }

        if (_textMesh == null)
        {
            _textMesh = GetComponentInChildren<TextMeshPro>();
        }

        if (_textMesh != null)
        {
            _textMesh.text = _displayText;
        }
        if (ScaleTextOnChange)
        {
            DoScale();
        }
    }

    public void DoScale()
    {
        if (_scaleTo == null)
        {
            _scaleTo = GetComponentInChildren<ScaleTo>();
        }

        if (_scaleTo != null)
        {
            _scaleTo.DoScale(true, false);
        }
    }

    public void ToggleRenderers(bool state)
    {
        Renderer[] rends = GetComponentsInChildren<Renderer>();
        for (int i = 0; i < rends.Length; i++)
        {
            rends[i].enabled = state;
        }
    }

    private void Update()
    {
        if (_disablesAfterDuration)
        {
            if (Time.time > _lastDisplayTime + _visibleDuration)
            {
                ToggleRenderers(false);
            }
        }
    }
}
