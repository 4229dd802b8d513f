using System;
using System.Collections.Generic;

using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif

namespace Melbetix.SuperLucky.LevelGeneration
{
    public class Deck<CardType>
    {
        List<CardType> _cards = new List<CardType>();

        public int CardCount
        {
            get { return _cards.Count; }
        }

        public void AddCard(CardType card, int howMany = 1)
        {
            for (var i = 0; i < howMany; i++)
            {
                _cards.Add(card);
            }
        }

        public void InsertCard(int index, CardType card)
        {
            _cards.Insert(index, card);
        }

        public bool TryDraw(out CardType card)
        {
            if (_cards.Count > 0)
            {
                card = _cards[_cards.Count - 1];
                _cards.RemoveAt(_cards.Count - 1);
                return true;
            }

            card = default(CardType);
            return false;
        }

        public bool TryPeek(out CardType card, int howFar = 1)
        {
            if (_cards.Count >= howFar && howFar > 0)
            {
                card = _cards[_cards.Count - howFar];
                return true;
            }

            card = default(CardType);
            return false;
        }

        public CardType Draw()
        {
            CardType value;
            TryDraw(out value);

            return value;
        }

        public CardType Peek(int howFar = 1)
        {
            CardType value;
            TryPeek(out value, howFar);

            return value;
        }

        public void Shuffle()
        {
            for (var i = 0; i < _cards.Count; i++)
            {
                var r = UnityEngine.Random.Range(0, _cards.Count);

                var temp = _cards[i];

                _cards[i] = _cards[r];
                _cards[r] = temp;
            }
        }
    }
}
