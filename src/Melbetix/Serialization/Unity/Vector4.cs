/*
 * Writes a Vector4 as the JSON array [x, y, z, w] and reads it back from an array, taking
 * components in that order.
 */
using System;
using UnityEngine;

using SimpleJSON;

public class Vector4Serializer : ObjectSerializer<Vector4> { 
	public Vector4Serializer() : base(true) { }
	
	public override object DeserializeObject(JSONNode node, Type targetType) { 
		JSONArray array = node.AsArray;
		if(array != null) {
			// At least four elements are required; for example, [0, 1, 0, 1, 5] reads as (0, 1, 0,
			// 1), while [0, 1] throws.
			if(array.Count >= 4) {
				return new Vector4(array[0].AsFloat, array[1].AsFloat, array[2].AsFloat, array[3].AsFloat);
			} else {
				throw new Exception(string.Format("Array count for {0} ({1}) is < 4", DataType, array.Count));
			}
		} else {
			throw new Exception(string.Format("Node for {0} is not a JSONArray!", DataType));
		}
	}
	
	protected override JSONNode SerializeType(Vector4 obj) {
		JSONArray array = new JSONArray();

		array.Add(new JSONData(obj.x));
		array.Add(new JSONData(obj.y));
		array.Add(new JSONData(obj.z));
		array.Add(new JSONData(obj.w));
		return array;
	}
}
