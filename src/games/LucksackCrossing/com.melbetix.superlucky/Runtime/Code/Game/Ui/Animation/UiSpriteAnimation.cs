/*
 * Cycles an Image through a list of sprites at a set number of frames per second. It is driven
 * every frame by unscaled time, so it keeps playing when the time scale is changed.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Melbetix.SuperLucky.Ui
{
  public class UiSpriteAnimation : MonoBehaviour
  {
    [SerializeField]
    private Image _image;
    [SerializeField]
    private float _frameRate = 10;
    [SerializeField]
    private List<Sprite> _sprites = new List<Sprite>();

    private float _currentFrameTime;
    private int   _currentFrame;

    private void SetSprite()
    {
      if (_image == null)
      {
        return;
      }

      _image.sprite = _sprites[_currentFrame];
    }

    private void UpdateAnim(float deltaTime)
    {
      // Fractional frames build up between calls. At 10 fps with a 0.25 s step this adds 2.5, so
      // two frames advance and 0.5 carries over.
      _currentFrameTime += deltaTime * _frameRate;

      if (_currentFrameTime >= 1f)
      {
        int framesToChange = (int)_currentFrameTime;
        _currentFrameTime  -= framesToChange;
        _currentFrame = (_currentFrame + framesToChange) % _sprites.Count;
        SetSprite();
      }
    }

    private void Update()
    {
      UpdateAnim(Time.unscaledDeltaTime);
    }
  }
}
