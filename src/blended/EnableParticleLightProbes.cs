/*
 * On Start, turns on light-probe lighting for the renderer of this object's particle system.
 */
using UnityEngine;

public class EnableParticleLightProbes : MonoBehaviour
{
 private void Start()
 {
  base.GetComponent<ParticleSystem>().GetComponent<Renderer>().useLightProbes = true;
 }
}
