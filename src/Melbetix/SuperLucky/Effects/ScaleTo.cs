// Bloops an object's scale as a GoKit tween: in (from a hidden size up to the bloop size, then back to full size) or out
// (up to the bloop size, then down to hidden). The component plays it on its own object with its sizes and duration.
using System.Collections.Generic;
using UnityEngine;

namespace Melbetix.SuperLucky.Effects
{
    public class ScaleTo : MonoBehaviour
    {
        private static readonly Dictionary<Transform, AbstractGoTween> Playing = new Dictionary<Transform, AbstractGoTween>();

        public float HideScale = 0.01f;
        public float BloopScale = 1.2f;
        public float ScaleDuration = 0.35f;

        private bool _hasScale;
        private Vector3 _scale;

        // The full size: the object's scale when first asked, unless set.
        public Vector3 Scale
        {
            get
            {
                if (!_hasScale)
                {
                    _scale = transform.localScale;
                    _hasScale = true;
                }
                return _scale;
            }
            set
            {
                _scale = value;
                _hasScale = true;
                transform.localScale = value;
            }
        }

        public bool IsPlayingTween
        {
            get
            {
                AbstractGoTween tween;
                return Playing.TryGetValue(transform, out tween) && tween.state == GoTweenState.Running;
            }
        }

        public void DoScale(bool scaleIn, bool immediate = false)
        {
            if (immediate)
            {
                Go.removeTween(Take(transform));
                transform.localScale = scaleIn ? Scale : Scale * HideScale;
                return;
            }
            PlayTween(transform, Scale, HideScale, BloopScale, ScaleDuration, scaleIn, true, true);
        }

        // Bloops in from fromScale times the full size, by way of bloopScale times it.
        public void DoScale(float fromScale, float bloopScale)
        {
            PlayTween(transform, Scale, fromScale, bloopScale, ScaleDuration, true, false, true);
        }

        // beginScaled: bloop in (else out); reverseProgress: start from the current scale, so an interrupted bloop turns
        // back smoothly (else snap to the start size first); beginActive: activate the object first.
        public static AbstractGoTween PlayTween(Transform target, Vector3 scale, float hideScale, float bloopScale, float duration, bool beginScaled = true, bool reverseProgress = false, bool beginActive = true)
        {
            Go.removeTween(Take(target));
            if (beginActive)
            {
                target.gameObject.SetActive(true);
            }
            if (!reverseProgress)
            {
                target.localScale = beginScaled ? scale * hideScale : scale;
            }
            var chain = new GoTweenChain();
            chain.append(new GoTween(target, duration * 0.5f, new GoTweenConfig().scale(scale * bloopScale).setEaseType(GoEaseType.SineOut)));
            chain.append(new GoTween(target, duration * 0.5f, new GoTweenConfig().scale(beginScaled ? scale : scale * hideScale).setEaseType(GoEaseType.SineInOut)));
            chain.play();
            Playing[target] = chain;
            return chain;
        }

        private static AbstractGoTween Take(Transform target)
        {
            AbstractGoTween tween;
            if (Playing.TryGetValue(target, out tween))
            {
                Playing.Remove(target);
            }
            return tween;
        }
    }
}
