/*
 * Turns off a Rigidbody's gravity while it touches a surface whose contact normal y lies between
 * _minYNormal and _maxYNormal. Such colliders are listed on enter and dropped on exit, on warp or
 * once destroyed. After each change and every frame, EvaluateGravity recomputes useGravity. A
 * child PlayerController off flat ground always gets gravity.
 */
using System.Collections.Generic;
using Melbetix.SuperLucky.Gameplay.Player;
using UnityEngine;
using Melbetix.Events;

public class DisableGravityWhileColliding : MonoBehaviour
{
    [SerializeField]
    private float _minYNormal = 0.7f;

    [SerializeField]
    private float _maxYNormal = 1f;

    private PlayerController _player;

    private Rigidbody _rigidbody;

    private LinkedList<Collider> _colliders = new LinkedList<Collider>();

    // Use this for initialization
    private void Start()
    {
        _rigidbody = HelperFunctions.FindComponent<Rigidbody>(this);

        // This needs to go on the Rigidbody's GameObject
        if (_rigidbody != null)
        {
            // When it is on a different GameObject, the component copies its serialized settings
            // onto a new instance on the Rigidbody's GameObject and destroys itself.
            if (_rigidbody.transform != transform)
            {
                // Move to Rigidbody's GameObject
                var json = Serialization.SerializeObject(this);
                var moved = _rigidbody.gameObject.AddComponent<DisableGravityWhileColliding>();
                Serialization.DeserializeObject(moved, json);
                Destroy(this);
            }
            else
            {
                _player = GetComponentInChildren<PlayerController>();

				// A warp forgets every recorded contact and re-evaluates gravity at once.
				this.RegisterEventHandler<PlayerWarpEvent>(e =>
				{
					_colliders.Clear();
					EvaluateGravity();
				}, true);
            }
        }
    }

    private void EvaluateGravity()
    {
        if (_rigidbody != null)
        {
            if (_player == null || _player.OnFlatGround)
            {
                // For example, resting on one floor with normal y 0.9 gives a count of 1, so
                // gravity is off; leaving that floor drops the count to 0 and gravity returns.
                _rigidbody.useGravity = _colliders.Count == 0;
            }
            else
            {
                _rigidbody.useGravity = true;
            }
        }
    }

    private void BringOutTheDead()
    {	// Removes any garbage-collected colliders that haven't been cleared already
        for (var it = _colliders.First; it != null;)
        {
            var next = it.Next;
            if (it.Value == null)
            {
                _colliders.Remove(it);
            }
            it = next;
        }
    }

    // Update is called once per frame
    private void Update()
    {
        // If no Rigidbody was found, Start is retried every frame until one appears.
        if (_rigidbody == null)
        {
            Start();
            return;
        }

        BringOutTheDead();

        EvaluateGravity();
    }

    private void OnCollisionEnter(Collision collision)
    {
        // Only the first contact point's normal is tested.
        Vector3 normal = collision.contacts[0].normal;
        if (normal.y <= _maxYNormal && normal.y >= _minYNormal)
        {
            if (!_colliders.Contains(collision.collider))
            {
                _colliders.AddLast(collision.collider);
            }
        }

        EvaluateGravity();
    }

    private void OnCollisionExit(Collision collision)
    {
        _colliders.Remove(collision.collider);
        EvaluateGravity();
    }
}
