using UnityEngine;

public class EnableOnStart : MonoBehaviour
{
 [SerializeField]
 private GameObject _targetObject;
 [SerializeField]
 private bool _enableInAwakeInstead;
 private void TurnOnObject()
 {
  bool flag = this._targetObject != null;
  if (flag)
  {
   this._targetObject.SetActive(true);
  }
 }
 private void Awake()
 {
  bool enableInAwakeInstead = this._enableInAwakeInstead;
  if (enableInAwakeInstead)
  {
   this.TurnOnObject();
  }
 }
 private void Start()
 {
  bool flag = !this._enableInAwakeInstead;
  if (flag)
  {
   this.TurnOnObject();
  }
 }
}
