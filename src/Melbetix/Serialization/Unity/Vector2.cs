/*
 * Writes a Vector2 as the JSON array [x, y] and reads it back from an array of at least two
 * numbers.
 */
using System;

using UnityEngine;

using SimpleJSON;

public class Vector2Serializer : ObjectSerializer<Vector2> {
    public Vector2Serializer() : base(true) { }

    public override object DeserializeObject(JSONNode node, Type targetType) {
        JSONArray array = node.AsArray;
		if(array != null) {
			// Extra elements are ignored, so [1, 2, 3] reads as (1, 2); shorter arrays or
			// non-arrays throw.
			if(array.Count >= 2) {
				return new Vector2(array[0].AsFloat, array[1].AsFloat);
			} else {
				throw new Exception(string.Format("Array count for {0} ({1}) is < 2", DataType, array.Count));
			}
		} else {
			throw new Exception(string.Format("Node for {0} is not a JSONArray!", DataType));
		}
    }

    protected override JSONNode SerializeType(Vector2 obj) {
        JSONArray array = new JSONArray();

        array.Add(new JSONData(obj.x));
        array.Add(new JSONData(obj.y));
        return array;
    }
}
