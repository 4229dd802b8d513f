/*
 * A Unity component whose Start and Update hooks are both empty, so it adds no behaviour.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Melbetix.SuperLucky.Ui
{
  public class UiSuperBookPage : MonoBehaviour
  {

    private void Start()
    {
    }

    private void Update()
    {

    }
  }
}
