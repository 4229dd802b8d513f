using Melbetix.SuperLucky.Gameplay.Player;
using UnityEngine;

// Turns its projector (a blob shadow or decal) off while the player is farther away than its range, on again when near.
public class DisableProjectorAtRange : MonoBehaviour
{
    [SerializeField]
    private float _range = 30f;

    private Projector _projector;

    private void Awake()
    {
        _projector = GetComponent<Projector>();
    }

    private void Update()
    {
        if (_projector == null || PlayerController.Instance == null)
        {
            return;
        }
        _projector.enabled = (PlayerController.Instance.transform.position - transform.position).sqrMagnitude <= _range * _range;
    }
}
