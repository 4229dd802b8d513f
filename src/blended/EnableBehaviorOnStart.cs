/*
 * After an optional delay, sets the enabled flag of one component to SetEnabled. It handles
 * Behaviour, Renderer and Collider; any other component type is left unchanged.
 */
using System.Collections;
using UnityEngine;

public class EnableBehaviorOnStart : MonoBehaviour
{
 public Component Component;
 public float Delay;
 public bool SetEnabled = true;
 /// <summary>
 /// Start runs as a coroutine so it can wait Delay seconds; a zero or negative delay acts at once.
 /// </summary>
 private IEnumerator Start()
 {
  if (this.Delay > 0f)
  {
   yield return new WaitForSeconds(this.Delay);
  }
  if (this.Component != null)
  {
   if (this.Component is Behaviour)
   {
    (this.Component as Behaviour).enabled = this.SetEnabled;
   }
   else
   {
    // Renderer and Collider do not derive from Behaviour in Unity, so each needs its own branch.
    if (this.Component is Renderer)
    {
     (this.Component as Renderer).enabled = this.SetEnabled;
    }
    else
    {
     if (this.Component is Collider)
     {
      (this.Component as Collider).enabled = this.SetEnabled;
     }
    }
   }
  }
 }
}
