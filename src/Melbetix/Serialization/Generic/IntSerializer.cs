/*
 * Converts int values to and from JSON, reading the node's int form and writing it as JSON data.
 */
using System;

using SimpleJSON;

public class IntSerializer : ObjectSerializer<int> { 
	public IntSerializer() : base(true) { }
	
	public override object DeserializeObject(JSONNode node, Type targetType) {
		return node.AsInt;
	}
	
	protected override JSONNode SerializeType(int obj) {
		return new JSONData(obj);
	}
}
