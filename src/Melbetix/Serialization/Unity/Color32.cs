/*
 * Stores a Color32 as the hex text of one int, packed as alpha, red, green and blue bytes.
 */
using System;
using UnityEngine;

using SimpleJSON;

public class Color32Serializer : ObjectSerializer<Color32> { 
	public Color32Serializer() : base(true) { }
	
	public override object DeserializeObject(JSONNode node, Type targetType) { 
		int val = Convert.ToInt32(node.Value, 16);
        byte a = (byte)(val >> 24);
        byte r = (byte)((val >> 16) & 0x000000FF);
        byte g = (byte)((val >> 8) & 0x000000FF);
        byte b = (byte)((val) & 0x000000FF);
		
		return new Color32(r, g, b, a);
	}
	
	protected override JSONNode SerializeType(Color32 col) {
		int result = 0;
		
		result |= col.a << 24;
		result |= col.r << 16;
		result |= col.g << 8;
		result |= col.b;
		
		// Example: r=1, g=2, b=3, a=255 gives "ff010203"; leading zeros are dropped, so alpha 0
		// yields a shorter string.
		return new JSONData(Convert.ToString(result, 16));
	}
}
