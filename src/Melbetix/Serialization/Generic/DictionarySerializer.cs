/*
 * Converts dictionaries to and from a JSON object keyed by the serialized keys' string values. As
 * a special serializer it handles any IDictionary; generic types take key and value types from
 * their two type arguments, and others use string for both.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using SimpleJSON;

public class DictionarySerializer : ObjectSerializer<IDictionary> {
    public DictionarySerializer() : base(false) { }

    public override object DeserializeObject(JSONNode node, Type targetType) {
        IDictionary dic = CreateDefaultInstance(targetType);

        Type keyType = typeof(string);
        Type valueType = typeof(string);

        if (targetType.IsGenericType) {
            Type[] genericTypes = targetType.GetGenericArguments();
            keyType = genericTypes[0];
            valueType = genericTypes[1];
        }

        foreach (KeyValuePair<string, JSONNode> kp in node as JSONClass) {
            object key = Serialization.CreateObject(kp.Key, keyType);
            dic[key] = Serialization.CreateObject(kp.Value, valueType);
        }

        return dic;
    }

    protected override JSONNode SerializeType(IDictionary dic) {
        Type[] genericTypes = dic.GetType().GetGenericArguments();
        Type keyType = typeof(string);
        Type valueType = typeof(string);

        if (genericTypes.Length == 2) {
            keyType = genericTypes[0];
            valueType = genericTypes[1];
        }

        JSONClass node = new JSONClass();

        foreach (DictionaryEntry entry in dic) {
            // Only the key's string Value becomes the property name, so two keys that serialize to
            // the same string end up as one entry, the later one winning.
            node[Serialization.SerializeObject(entry.Key, keyType).Value] = Serialization.SerializeObject(entry.Value, valueType);
        }

        return node;
    }
}
