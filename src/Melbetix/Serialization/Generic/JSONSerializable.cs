/*
 * Lets objects convert themselves, writing through SerializeJSON and reading by filling a fresh
 * instance through DeserializeJSON.
 */
using System;
using Melbetix.Unity;
using Melbetix.Data.Tree;

using SimpleJSON;

public class JSONSerializableSerializer : ObjectSerializer<IJSONSerializable> { 
	public JSONSerializableSerializer() : base(false) { }
	
	public override object DeserializeObject(JSONNode node, Type targetType) {
		// targetType needs a parameterless constructor and must implement IJSONSerializable, or
		// obj is null on the next line.
		IJSONSerializable obj = Activator.CreateInstance(targetType) as IJSONSerializable;
		obj.DeserializeJSON(node);
		
		return obj;
	}
	
	protected override JSONNode SerializeType(IJSONSerializable obj) {
		return obj.SerializeJSON();
	}
}
