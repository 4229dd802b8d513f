/*
 * Keeps this object active only while MappedTransformDictionary holds at least one entry under
 * MappedTransformName. It checks once at Start and then repeatedly through DelayedWork. It also
 * starts or stops the linked light sequence to match.
 */
using UnityEngine;
using System.Collections.Generic;

public class SetActiveBasedOnExistingMappedTransforms : MonoBehaviour
{
    public string MappedTransformName;
    public LightSequenceController LightsToEnable;

    bool Validator()
    {
        // Unity's overloaded equality makes this false once the component is destroyed.
        return this != null;
    }

    void Start()
    {
        DelayedWork.AddRepeated(new DelayedWorkAction(this, CheckActive, Validator), 10);

        // Runs once right away so the state is correct before the first repeated check.
        CheckActive();
    }

    void CheckActive()
    {
        bool isActive = ShouldBeActive();

        gameObject.SetActive( isActive );

        if (LightsToEnable != null)
        {
            if ( isActive == true )
            {
				// A sequence starts only when none is running, so repeated checks while active
				// don't restart it.
				if ( LightsToEnable.ActiveSequenceType == LightSequenceController.SequenceType.None )
				{
                    LightsToEnable.Sequence( LightsToEnable.DefaultDelay );
                }
            }
            else
            {
                // Only a running Sequence is stopped. Other sequence types are left alone.
                if (LightsToEnable.ActiveSequenceType == LightSequenceController.SequenceType.Sequence)
                {
                    LightsToEnable.StopSequence();
                }
            }
        }
    }

    bool ShouldBeActive()
    {
        List<MappedTransform> transformsWithThisTag = MappedTransformDictionary.GetExistingList( MappedTransformName );
        if ( transformsWithThisTag == null )
        {
            // A missing list and an empty list both mean inactive.
            return false;
        }

        // if the list isn't null but doesn't contain anything; we should not be active.
        if ( transformsWithThisTag.Count == 0 ) 
        {
            return false;
        }

        return true;
    }
}
