// An event one component sends another's Events: the receiver accepts it, consumes it (nothing else should react) or sends an answer back to the source.
using Melbetix.Events;
using Melbetix.SuperLucky.Gameplay.Player;
using UnityEngine;

namespace Melbetix.SuperLucky.Interactions
{
    public class InteractionEvent
    {
        private enum RequestResult
        {
            Silent,
            Accepted,
            Consumed
        }

        private RequestResult _result;
        private PlayerController _player;
        private bool _playerLooked;

        public InteractionEvent(Component source)
        {
            SourceComponent = source;
        }

        public Component SourceComponent { get; private set; }

        public GameObject SourceObject
        {
            get { return SourceComponent != null ? SourceComponent.gameObject : null; }
        }

        // The player that caused this, when the source belongs to the player.
        public virtual PlayerController Player
        {
            get
            {
                if (!_playerLooked && SourceComponent != null)
                {
                    _player = SourceComponent.GetComponentInParent<PlayerController>();
                    _playerLooked = true;
                }
                return _player;
            }
        }

        public bool IsPlayerInteraction
        {
            get { return Player != null; }
        }

        public bool IsAccepted
        {
            get { return _result == RequestResult.Accepted; }
        }

        // Nobody refused it: no receiver consumed it.
        public bool IsSilentOrAccepted
        {
            get { return _result != RequestResult.Consumed; }
        }

        public void Accept()
        {
            if (_result != RequestResult.Consumed)
            {
                _result = RequestResult.Accepted;
            }
        }

        public void Consume()
        {
            _result = RequestResult.Consumed;
        }

        protected void ResetRequestResult()
        {
            _result = RequestResult.Silent;
        }

        public void SendBack(object answer)
        {
            if (SourceComponent != null)
            {
                SourceComponent.SendEvent(answer);
            }
        }
    }
}
