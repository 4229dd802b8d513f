/*
 * Forwards trigger entries to the inherited triggerDelegate only for colliders whose GameObject
 * has the tag in _tagName.
 */
using UnityEngine;

public class AkTriggerEnterForTag : AkTriggerEnter
{
    [SerializeField] private string _tagName = "PlayerTrigger";
    
    void OnTriggerEnter( Collider in_other )
    {
        if ( triggerDelegate != null && in_other.gameObject.CompareTag( _tagName ) ) 
            triggerDelegate( in_other.gameObject );
    }
}
