/*
 * Keeps a short-lived list of physics contact points for this object and answers which contact is
 * newest overall or newest with an upward-facing normal. Unity's collision enter and stay
 * callbacks add every contact point of a collision, stamped with Time.time, using pooled Contact
 * objects. Before each add or query, contacts older than DurationToKeepContacts are returned to
 * the pool and dropped, so answers reflect only roughly the last tenth of a second.
 */
using Melbetix.Core.Pool;
using UnityEngine;

public class CollisionTracker : MonoBehaviour
{
	/// <summary>
	/// Contacts timed earlier than Time.time minus this are pruned; at Time.time 5.0 the cutoff is
	/// 4.9.
	/// </summary>
	public const float	DurationToKeepContacts = 0.1f;

	/// <summary>
	/// Pooled record of one contact point; Init overwrites all four properties, so a reused
	/// instance carries nothing over from its previous use.
	/// </summary>
	public class Contact
	{
		public Vector3	Position { get; private set; }
		public Vector3	OffsetFromCenter { get; private set; }
		public Vector3	Normal { get; private set; }
		public float	ContactTime { get; private set; }

		public void Init(Vector3 position, Vector3 offset, Vector3 normal, float time)
		{
			Position = position;
			OffsetFromCenter = offset;
			Normal = normal;
			ContactTime = time;
		}

		public void Reset()
		{}
	}

	private System.Collections.Generic.List< Contact >	_contacts					= new System.Collections.Generic.List< Contact >();
	/// <summary>
	/// Supplies Contact instances, and every contact pruned from _contacts is released back here
	/// for reuse.
	/// </summary>
	private ObjectPool< Contact >						_contactPool				= new ObjectPool<Contact>(() => new Contact(),
																											(c) => c.Reset(),
																											initialSize:32, growSize:8); 

	/// <summary>
	/// Returns null when no contact survives pruning; on equal times the earlier-listed contact
	/// wins, because only a strictly greater time replaces it.
	/// </summary>
	public Contact GetMostRecentContact()
	{
		BringOutTheDead();

		Contact mostRecent = null;

		for (int iContact = 0; iContact < _contacts.Count; ++iContact)
		{
			if (mostRecent == null || _contacts[iContact].ContactTime > mostRecent.ContactTime)
				mostRecent = _contacts[iContact];
		}

		return mostRecent;
	}

	/// <summary>
	/// Ground means a normal with positive y, so walls (y = 0) and ceilings are ignored; returns
	/// null if no such contact remains.
	/// </summary>
	public Contact GetMostRecentGroundContact()
	{
		BringOutTheDead();

		Contact mostRecent = null;

		for (int iContact = 0; iContact < _contacts.Count; ++iContact)
		{
			if (_contacts[iContact].Normal.y > 0.0f &&
				(mostRecent == null || _contacts[iContact].ContactTime > mostRecent.ContactTime))
			{
				mostRecent = _contacts[iContact];
			}
		}

		return mostRecent;
	}

	private void BringOutTheDead()
	{
		if (_contacts.Count > 0)
		{
			float cutoff = Time.time - DurationToKeepContacts;

			// Iterates backwards so RemoveAt does not shift the indices still to be visited.
			for (int iContact = _contacts.Count - 1; iContact >= 0; --iContact)
			{
				if (_contacts[iContact].ContactTime < cutoff)
				{
					_contactPool.ReleaseObject(_contacts[iContact]);
					_contacts.RemoveAt(iContact);
				}
			}
		}
	}

	private void TrackCollision(Collision collision)
	{
		BringOutTheDead();

		// Only track collisions that have contacts.
		if (collision.contacts.Length > 0)
		{
			foreach (ContactPoint contactPoint in collision.contacts)
			{
				Contact contact = _contactPool.GetObject();
				// The offset is taken from this transform's position at the moment of contact and
				// is not updated afterwards.
				contact.Init(contactPoint.point, contactPoint.point - transform.position, contactPoint.normal, Time.time);
				_contacts.Add(contact);
			}
		}
	}

	void OnCollisionEnter(Collision collision)
	{
		TrackCollision(collision);
	}

	/// <summary>
	/// Stay fires on each physics step while touching, so a held contact is re-added repeatedly,
	/// and several entries for one point can coexist within the pruning window.
	/// </summary>
	void OnCollisionStay(Collision collision)
	{
		TrackCollision(collision);
	}
}
