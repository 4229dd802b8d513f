/*
 * Shows a non-negative integer as a row of spawned tally objects, each TallyOffset further along
 * in local space. A change to Value rebuilds the row: entries whose object was destroyed are
 * dropped, missing objects are spawned, the first Value are shown and the rest are hidden but kept
 * for reuse. Start applies InitialValue only if nothing has set Value yet. Showing and hiding
 * animate through ScaleTo when the object has one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Melbetix.SuperLucky.Effects;
using UnityEngine;

/// <summary>
/// A group of scalable rectangles, which will show "ticks", like little sticks of gum or lines of tallies.
/// </summary>
public class UITally : MonoBehaviour
{
    public GameObject TallyPrefab;
    public Vector3 TallyOffset = Vector3.forward * 0.25f;

    private int _value;
    public int Value
    {
        get
        {
            return _value;
        }
        set
        {
            // The flag is set even when the value does not change, so a zero written before Start
            // still stops InitialValue from replacing it.
            _valueWasSet = true;
            var valueClamp = Mathf.Max(value, 0);
            if(_value != valueClamp)
            {
                _value = valueClamp;
                RefreshTally();
            }
        }
    }

    public int InitialValue = 4;
    private bool _valueWasSet;

    private void BringOutTheDead()
    {
        // Walking backwards lets RemoveAt run without skipping the element that shifts into the
        // freed slot.
        for(int i = _tallyPrefabInstances.Count - 1; i >= 0; i--)
        {
            var tallyObject = _tallyPrefabInstances[i];
            if(tallyObject.Visual == null)
            {
                _tallyPrefabInstances.RemoveAt(i);
            }
        }
    }

    private List<TallyObject> _tallyPrefabInstances = new List<TallyObject>();

    private void PositionAndActivate(int index)
    {
        if(index < 0)
        {
            return;
        }

        if(index >= _tallyPrefabInstances.Count)
        {
            return;
        }

        // Offset grows with the index: with the default offset, index 2 sits 0.5 units forward.
        var tallyObject = _tallyPrefabInstances[index];

        if(tallyObject == null)
        {
            return;
        }

        //set whatever position
        tallyObject.Visual.transform.localPosition = TallyOffset * index;

        //set active
        tallyObject.SetState(true);
    }

    private void Start()
    {
        if(!_valueWasSet)
        {
            Value = InitialValue;
        }
    }

    private void RefreshTally()
    {
        //maintain the same value of tally objects in the list
        BringOutTheDead();

        // Only the shortfall is spawned: with 3 stored and a value of 5, two new objects are made.
        // Passing false to SetParent keeps the prefab's local transform.
        for(int i = _tallyPrefabInstances.Count; i < _value; i++)
        {
            var go = Instantiate(TallyPrefab);
            go.transform.SetParent(transform, false);

            _tallyPrefabInstances.Add(new TallyObject()
            {
                Visual = go
            });
        }

        for(var i = 0; i < _value; i++)
        {
            PositionAndActivate(i);
        }

        // Surplus objects are hidden rather than destroyed, so a later increase reuses them.
        for(var i = _value; i < _tallyPrefabInstances.Count; i++)
        {
            _tallyPrefabInstances[i].SetState(false);
        }
    }

    private class TallyObject
    {
        public GameObject Visual;
        /// <summary>
        /// This starts as false, so the first SetState(true) on a new entry goes ahead.
        /// </summary>
        private bool _targetState;

        private IEnumerator SetTallyActiveRoutine(ScaleTo scaleTo, bool state)
        {
            scaleTo.DoScale(state, false);
            // After the scale time, the object is toggled only if no newer request changed the
            // target, so a quick hide-then-show cannot leave a shown tick inactive.
            yield return new WaitForSeconds(scaleTo.ScaleDuration);

            if(_targetState == state)
            {
                scaleTo.gameObject.SetActive(state);
            }
        }

        public void SetState(bool state)
        {
            if(Visual == null)
            {
                return;
            }

            // Repeated requests for the same state are ignored, so refreshing already-visible
            // ticks does not restart their animation.
            if(_targetState == state)
            {
                return;
            }

            _targetState = state;
            var scaler = Visual.GetComponent<ScaleTo>();
            if(scaler != null)
            {
                // The object is activated first so the coroutine can run and a hide can play its
                // shrink before the object is deactivated.
                Visual.SetActive(true);
                scaler.StartCoroutine(SetTallyActiveRoutine(scaler, state));
            }
            else
            {
                Visual.SetActive(state);
            }
        }
    }
}
