using System;
using UnityEngine;


namespace Melbetix.Unity.Persist
{
	public static class PersistExtensions
	{
		public static String GetPathToParent(this Transform t, Transform parent)
		{
			String path = string.Empty;
			while (t.parent != null && t.parent != parent)
			{
				path = string.Format("{0}/{1}", t.parent.name, path);
				t = t.parent;
			}

			return path;
		}

		// this essentially works like Name but based off of objects parents!
		/// <summary>
		/// Returns a path of object names, stemming from the first non-null parent from this transform up the chain
		/// 
		/// Here is some overhead:
		/// SceneRoot (parent=null)
		///     BadGuys  (parent=SceneRoot)
		///         Boss  (parent=BadGuys)
		///             Minion  (parent=Boss)
		///                 SubMinion  (parent=Minion)
		/// if this method was called on SubMinion, this is how the returned path would like.
		/// SceneRoot/BadGuys/Boss/Minion/
		/// 
		/// This is used in conjunction with Persistence::GetTransformFromRelativePath
		/// </summary>
		public static String GetParentPath(this Transform t)
		{
			String path = string.Empty;
			while (t.parent != null)
			{
				path = string.Format("{0}/{1}", t.parent.name, path);
				t = t.parent;
			}

			return path;
		}

		// serialization
		public static void Serialize(this Transform t, Stream s)
		{
			t.position.Serialize(s);
			t.rotation.Serialize(s);
			t.localScale.Serialize(s);
		}

		public static void Deserialize(this Transform t, Stream s)
		{
			t.position = Vector3.zero.Deserialize(s);
			t.rotation = Quaternion.identity.Deserialize(s);
			t.localScale = Vector3.zero.Deserialize(s);
		}
		public static void Serialize(this Vector3 v, Stream s)
		{
			s.WriteNext(v.x);
			s.WriteNext(v.y);
			s.WriteNext(v.z);
		}

		public static Vector3 Deserialize(this Vector3 v, Stream s)
		{
			v.x = (float)s.ReadNext();
			v.y = (float)s.ReadNext();
			v.z = (float)s.ReadNext();
			return v;
		}

		public static void Serialize(this Quaternion q, Stream s)
		{
			s.WriteNext(q.x);
			s.WriteNext(q.y);
			s.WriteNext(q.z);
			s.WriteNext(q.w);
		}

		public static Quaternion Deserialize(this Quaternion q, Stream s)
		{
			q.x = (float)s.ReadNext();
			q.y = (float)s.ReadNext();
			q.z = (float)s.ReadNext();
			q.w = (float)s.ReadNext();
			return q;
		}
	}
}
