using System.Collections;
using UnityEngine;

public class EnableBehaviorOnStart : MonoBehaviour
{
 public Component Component;
 public float Delay;
 public bool SetEnabled = true;
 private IEnumerator Start()
 {
  bool flag = this.Delay > 0f;
  if (flag)
  {
   yield return new WaitForSeconds(this.Delay);
  }
  bool flag2 = this.Component != null;
  if (flag2)
  {
   bool flag3 = this.Component is Behaviour;
   if (flag3)
   {
    (this.Component as Behaviour).enabled = this.SetEnabled;
   }
   else
   {
    bool flag4 = this.Component is Renderer;
    if (flag4)
    {
     (this.Component as Renderer).enabled = this.SetEnabled;
    }
    else
    {
     bool flag5 = this.Component is Collider;
     if (flag5)
     {
      (this.Component as Collider).enabled = this.SetEnabled;
     }
    }
   }
  }
  yield break;
 }
}
