/*
 * Stores enum values as their ToString text and parses that text back into the requested enum
 * type, ignoring case.
 */
using System;

using SimpleJSON;

public class EnumSerializer : ObjectSerializer { 
	public EnumSerializer() : base(typeof(System.Enum), false) { }
	
	public override object DeserializeObject(JSONNode node, Type targetType) {
		return Enum.Parse(targetType, node.Value, true);
	}
	public override JSONNode SerializeObject(object obj) {
		return new JSONData(obj.ToString());
	}
}
