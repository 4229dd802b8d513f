/*
 * Converts IList collections to JSON arrays and back; a new list comes from the target type's
 * parameterless constructor and is filled with Add. The element type is the first generic
 * argument, or string for non-generic lists.
 */
using System;
using System.Collections;

using SimpleJSON;

public class ListSerializer : ObjectSerializer<IList> { 
	public ListSerializer() : base(false) { }
	
	public override object DeserializeObject(JSONNode node, Type targetType) { 
		IList list = CreateDefaultInstance(targetType);
		
		Type objectType = typeof(string);
		
		if(targetType.IsGenericType) { 
			objectType = targetType.GetGenericArguments()[0];
		}
		
		foreach(JSONNode child in node as JSONArray) {
			list.Add(Serialization.CreateObject(child, objectType));
		}
		
		return list;
	}
	
	protected override JSONNode SerializeType(IList obj) {
		JSONArray node = new JSONArray();
		
		Type objectType = typeof(string);
		
		if(obj.GetType().IsGenericType) { 
			objectType = obj.GetType().GetGenericArguments()[0];
		}
		
		foreach(object child in obj) {
			node.Add(Serialization.SerializeObject(child, objectType));
		}
		return node;
	}
}
