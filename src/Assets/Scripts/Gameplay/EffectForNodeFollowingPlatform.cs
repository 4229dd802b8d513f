/*
 * Stores an effect name in the inspector and holds no behaviour itself.
 */
using UnityEngine;

public class EffectForNodeFollowingPlatform : MonoBehaviour {

	public string EffectToPlay;

}
