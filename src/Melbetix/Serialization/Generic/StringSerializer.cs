/*
 * Converts strings to and from JSON, reading the node's raw text value and writing the string as
 * JSON data.
 */
using System;

using SimpleJSON;

public class StringSerializer : ObjectSerializer<string> { 
	public StringSerializer() : base(true) { }
	
	public override object DeserializeObject(JSONNode node, Type targetType) {
		return node.Value;
	}
	
	protected override JSONNode SerializeType(string obj) {
		return new JSONData(obj);
	}
}
