/*
 * Converts bool values to and from JSON, reading the node's boolean form and writing the value as
 * JSON data.
 */
using System;

using SimpleJSON;

public class BoolSerializer : ObjectSerializer<bool> { 
	public BoolSerializer() : base(true) { }
	
	public override object DeserializeObject(JSONNode node, Type targetType) {
		return node.AsBool;
	}
	
	protected override JSONNode SerializeType(bool obj) {
		return new JSONData(obj);
	}
}
