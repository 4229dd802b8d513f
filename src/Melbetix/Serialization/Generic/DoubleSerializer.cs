/*
 * Converts doubles to and from JSON: reading takes the node's double form, and writing wraps the
 * value in JSON data.
 */
using System;

using SimpleJSON;

public class DoubleSerializer : ObjectSerializer<double> { 
	public DoubleSerializer() : base(true) { }
	
	public override object DeserializeObject(JSONNode node, Type targetType) {
		return node.AsDouble;
	}
	
	protected override JSONNode SerializeType(double obj) {
		return new JSONData(obj);
	}
}
