/*
 * Converts float values to and from JSON, reading the node's float form and writing the value as
 * JSON data.
 */
using System;

using SimpleJSON;

public class FloatSerializer : ObjectSerializer<float> { 
	public FloatSerializer() : base(true) { }
	
	public override object DeserializeObject(JSONNode node, Type targetType) {
		return node.AsFloat;
	}
	
	protected override JSONNode SerializeType(float obj) {
		return new JSONData(obj);
	}
}
