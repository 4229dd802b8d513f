/*
 * Writes a Vector3 as the JSON array [x, y, z] and reads it back from the first three numbers of
 * an array.
 */
using System;
using UnityEngine;

using SimpleJSON;

public class Vector3Serializer : ObjectSerializer<Vector3> { 
	public Vector3Serializer() : base(true) { }
	
	public override object DeserializeObject(JSONNode node, Type targetType) { 
		// AsArray gives null when the node is not an array, which the check below turns into an
		// exception.
		JSONArray array = node.AsArray;
		if(array != null) {
			if(array.Count >= 3) {
				return new Vector3(array[0].AsFloat, array[1].AsFloat, array[2].AsFloat);
			} else {
				throw new Exception(string.Format("Array count for {0} ({1}) is < 3", DataType, array.Count));
			}
		} else {
			throw new Exception(string.Format("Node for {0} is not a JSONArray!", DataType));
		}
	}
	
	protected override JSONNode SerializeType(Vector3 obj) {
		JSONArray array = new JSONArray();

		array.Add(new JSONData(obj.x));
		array.Add(new JSONData(obj.y));
		array.Add(new JSONData(obj.z));
		return array;
	}
}
