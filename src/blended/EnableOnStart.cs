/*
 * Activates a target object either in Awake or in Start, chosen by a serialized flag, and does
 * nothing if no target is set.
 */
using UnityEngine;

public class EnableOnStart : MonoBehaviour
{
 [SerializeField]
 private GameObject _targetObject;
 [SerializeField]
 private bool _enableInAwakeInstead;
 private void TurnOnObject()
 {
  if (this._targetObject != null)
  {
   this._targetObject.SetActive(true);
  }
 }
 private void Awake()
 {
  if (this._enableInAwakeInstead)
  {
   this.TurnOnObject();
  }
 }
 private void Start()
 {
  if (!this._enableInAwakeInstead)
  {
   this.TurnOnObject();
  }
 }
}
