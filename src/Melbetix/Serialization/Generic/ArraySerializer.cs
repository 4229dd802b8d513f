/*
 * Converts any array to a JSON array and back, serializing each element against the array's
 * element type and rebuilding an array sized to the node's child count.
 */
using System;

using SimpleJSON;

public class ArraySerializer : ObjectSerializer<Array> { 
	public ArraySerializer() : base(false) { }
	
	public override object DeserializeObject(JSONNode node, Type targetType) { 
		Type elementType = targetType.GetElementType();
		
		Array a = Array.CreateInstance(elementType, node.Count);
		
		int index = 0;
		
		foreach(JSONNode child in node as JSONArray) {
			a.SetValue(Serialization.CreateObject(child, elementType), index++);
		}
		
		return a;
	}
	
	protected override JSONNode SerializeType(Array obj) {
		JSONArray node = new JSONArray();
		
		Type objectType = obj.GetType().GetElementType();
		
		foreach(object child in obj) {
			node.Add(Serialization.SerializeObject(child, objectType));
		}
		return node;
	}
}
