/*
 * Keeps an Animator, filling it on Start from this object or its children when none is assigned in
 * the inspector.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Melbetix.SuperLucky.Ui
{
  public class UiSuperBook : MonoBehaviour
  {
    [SerializeField]
    private Animator _animator;

    private void Start()
    {
      if (_animator == null)
      {
        _animator = GetComponentInChildren<Animator>();
      }
    }

    private void Update()
    {

    }
  }
}
