/*
 * Stores a LayerMask as its raw int bit value and rebuilds the mask from that int when reading.
 */
using System;
using UnityEngine;

using SimpleJSON;

public class LayerMaskSerializer : ObjectSerializer<LayerMask> { 
	public LayerMaskSerializer() : base(true) { }
	
	public override object DeserializeObject(JSONNode node, Type targetType) { 
		return new LayerMask() { value = node.AsInt };
	}
	
	protected override JSONNode SerializeType(LayerMask obj) {
		return new JSONData(obj.value);
	}
}
