/*
 * Reflection-driven JSON conversion built on SimpleJSON: objects go out through SerializeObject
 * and come back through CreateObject or DeserializeObject. Both directions first ask
 * FindSerializer for a registered ObjectSerializer, which Initialize discovers lazily by
 * instantiating each concrete subclass in the executing assembly. When none matches, a class is
 * walked member by member with FindAllFields and FindAllProperties, recursing per member. A
 * "__type" key records the runtime type whenever it differs from the declared one, so subclasses
 * survive the round trip.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using SimpleJSON;
using Melbetix.Data.Tree;

using Melbetix.Unity.Debug;

/// <summary>
/// Base for pluggable converters; the direct-serialization flag picks exact-type dictionary
/// registration when true, otherwise the ordered list checked with ShouldSerialize.
/// </summary>
public abstract class ObjectSerializer {
    Type _dataType;
    bool _exactTypeSerialization;

    // these are set by the renderer/data extraction system for fancy editing
    public FieldInfo ActiveField { get { return _activeField; } set { _activeProperty = null; _activeField = value; } }
    /// <summary>
    /// Each setter clears the other member, so at most one of ActiveField and ActiveProperty is
    /// non-null; Serialization.DeserializeObject sets one of them and ActiveInstance, the member's
    /// current value, right before calling DeserializeObject.
    /// </summary>
    public PropertyInfo ActiveProperty { get { return _activeProperty; } set { _activeField = null; _activeProperty = value; } }
    public object ActiveInstance { get; set; }
    FieldInfo _activeField;
    PropertyInfo _activeProperty;

    public ObjectSerializer(Type type, bool useDirectTypeSerialization) {
        _dataType = type;
        _exactTypeSerialization = useDirectTypeSerialization;
    }

    public abstract JSONNode SerializeObject(object obj);
    public abstract object DeserializeObject(JSONNode node, Type targetType);

    public virtual Type DataType { get { return _dataType; } }
    public virtual bool UseDirectTypeSerialization { get { return _exactTypeSerialization; } }

    /// <summary>
    /// Matters only for serializers in the special list: accepts DataType itself and anything
    /// deriving from or implementing it, e.g. IList accepts List&lt;int&gt;; null never matches.
    /// </summary>
    public virtual bool ShouldSerialize(Type type) {
        return type == null ? false : _dataType.IsAssignableFrom(type);
    }
}

/// <summary>
/// Supplies the JSON key for a field or property and includes the member even when it is not
/// public.
/// </summary>
public class SerializeWithName : Attribute {
    public SerializeWithName(string name) {
        this.Name = name;
    }

    public string Name { get; private set; }
}

/// <summary>
/// Marker that opts a field or property in under its own name.
/// </summary>
public class SerializablePropertyAttribute : Attribute {
    public SerializablePropertyAttribute() {
    }
}

/// <summary>
/// Typed base: subclasses implement SerializeType and DeserializeObject; the default flag true
/// registers by exact type.
/// </summary>
public abstract class ObjectSerializer<T> : ObjectSerializer {
    public ObjectSerializer(bool useDirectTypeSerialization=true) : base(typeof(T), useDirectTypeSerialization) { }

    protected abstract JSONNode SerializeType(T obj);

    protected T CreateDefaultInstance(Type targetType) {
        return (T)Serialization.CreateDefaultInstance(targetType);
    }

    /// <summary>
    /// An object that is not a T, null included, yields null rather than an exception.
    /// </summary>
    public override JSONNode SerializeObject(object obj) {
        if (obj is T) {
            return SerializeType((T)obj);
        }
        return null;
    }
}

public static class Serialization {
    static Dictionary<Type, ObjectSerializer> _serializersByType = new Dictionary<Type, ObjectSerializer>();
    /// <summary>
    /// Exact-type serializers overwrite earlier ones with the same DataType; the special list keeps
    /// GetTypes order.
    /// </summary>
    static List<ObjectSerializer> _specialSerializers = new List<ObjectSerializer>();

    static void AddSerializer(ObjectSerializer instance) {
        if(instance.UseDirectTypeSerialization) {
            _serializersByType[instance.DataType] = instance;
        } else {
            _specialSerializers.Add(instance);
        }
    }

    static bool _setup = false;

    /// <summary>
    /// Runs its scan once, on the first FindSerializer call. Each concrete subclass needs a public
    /// parameterless constructor, since Activator.CreateInstance is called with no arguments.
    /// </summary>
    static void Initialize() {
        if(_setup)
            return;

        Assembly assembly = Assembly.GetExecutingAssembly();

        Type baseTypeForSerializer = typeof(ObjectSerializer);
        foreach(Type type in assembly.GetTypes()) {
            if(type.IsClass && (!type.IsAbstract) && type.IsSubclassOf(baseTypeForSerializer)) {
                ObjectSerializer s = Activator.CreateInstance(type) as ObjectSerializer;

                if(s.UseDirectTypeSerialization) {
                    _serializersByType[s.DataType] = s;
                } else {
                    _specialSerializers.Add(s);
                }

            }
        }
        _setup = true;
    }

    /// <summary>
    /// An exact DataType match wins; otherwise the first special serializer that accepts the type,
    /// so a type fitting several (an int[] is both an Array and an IList) goes to whichever was
    /// registered first. Returns null when nothing matches.
    /// </summary>
    static ObjectSerializer FindSerializer(Type type) {
        Initialize();

        ObjectSerializer result;

        if(!_serializersByType.TryGetValue(type, out result)) {
            // new systems may not be as efficient...
            result = _specialSerializers.Find( (ObjectSerializer s) => { return s.ShouldSerialize(type); } );
        }
        return result;
    }

    // makes you a new instance of target type
    public static object CreateDefaultInstance(Type targetType) {
        // Throws when the type has no public parameterless constructor.
        return Activator.CreateInstance(targetType);
    }

    /// <summary>
    /// Reports each selected property of type, then of each base class up to object. Indexers and
    /// properties lacking either accessor, private accessors counted, are never reported. The first
    /// relevant attribute decides: SerializeWithName supplies the key, NonSerialized excludes,
    /// Serializable, SerializeField or SerializablePropertyAttribute include under the property
    /// name.
    /// </summary>
    public static void FindAllProperties(object instance, Type type, Action<string, PropertyInfo> forEach, bool serializableOnly=true) {
        if(instance == null)
            return;

        PropertyInfo[] properties = type.GetProperties(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
        foreach(PropertyInfo propertyInfo in properties) {
            if(propertyInfo.GetIndexParameters().Length > 0)
                continue;

            if(propertyInfo.GetGetMethod(true) == null)
                continue;

            if(propertyInfo.GetSetMethod(true) == null)
                continue;

            // With serializableOnly true every property starts excluded and needs one of the
            // attributes below; with false it starts under its own name.
            string name = (!serializableOnly && propertyInfo.GetGetMethod(true) != null && propertyInfo.GetSetMethod(true) != null) ? propertyInfo.Name : null;

            foreach(object s in propertyInfo.GetCustomAttributes(false)) {
                if(s is SerializeWithName) {
                    name = (s as SerializeWithName).Name;
                    break;
                }

                if(s is System.NonSerializedAttribute) {
                    name = null;
                    break;
                }

                if(s is System.SerializableAttribute || s is UnityEngine.SerializeField || s is SerializablePropertyAttribute) {
                    name = propertyInfo.Name;
                    break;
                } 
            }

            if(name != null) {
                forEach(name, propertyInfo);
            }
        }

        if(type.BaseType != typeof(object)) {
            // Base classes are always searched with serializableOnly true, whatever the caller
            // passed.
            FindAllProperties(instance, type.BaseType, forEach, true);
        }
    }

    public static void FindAllProperties(object instance, Action<string, PropertyInfo> forEach, bool serializeableOnly = true) {
        if(instance == null)
            return;

        Type type = instance.GetType();
        FindAllProperties(instance, type, forEach, serializeableOnly);
    }
        
    /// <summary>
    /// Same walk as FindAllProperties but for instance fields: a public field is included by
    /// default, a non-public one needs an attribute, and NonSerialized excludes either.
    /// </summary>
    public static void FindAllFields(object instance, Type type, Action<string, FieldInfo> forEach) {
        if(instance == null)
            return;

        FieldInfo[] fields = type.GetFields( BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance );

        foreach(FieldInfo fieldInfo in fields) {
            // only serializable in these cases:
            // no [NonSerialized]
            // is [SerializeWithName]
            // [Serializable] or [SerializeField] or is otherwise IS public
            string name = fieldInfo.IsPublic ? fieldInfo.Name : null;

            foreach(object s in fieldInfo.GetCustomAttributes(false)) {
                if(s is SerializeWithName) {
                    name = (s as SerializeWithName).Name;
                    break;
                }

                if(s is System.NonSerializedAttribute) {
                    name = null;
                    break;
                }

                if(s is System.SerializableAttribute || s is UnityEngine.SerializeField || s is SerializablePropertyAttribute) {
                    name = fieldInfo.Name;
                    break;
                } 
            }

            if(name != null) {
                forEach(name, fieldInfo);
            }
        }

        if(type.BaseType != typeof(object)) {
            FindAllFields(instance, type.BaseType, forEach);
        }
    }

    // copies all the fields from source to dest if dest.GetType() isassignable from source.GetType()
    public static bool CopyObject(object source, object dest, Func<string,bool> toIgnore=null) {
        // Returns false instead of throwing when either side is null or source is not dest's type
        // or a subclass of it.
        if(source == null || dest == null || !dest.GetType().IsAssignableFrom(source.GetType()))
            return false;

        // Members come from dest's type, which source is or derives from, so reading them from
        // source works; a subclass's extra members are not copied.
        FieldInfo[] fields = dest.GetType().GetFields( BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance );
        PropertyInfo[] properties = dest.GetType().GetProperties( BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance );

        // Fields are assigned directly with no attribute filtering, private ones included, so
        // reference-type values end up shared.
        foreach(FieldInfo fieldInfo in fields) {
            if(toIgnore != null && toIgnore(fieldInfo.Name))
                continue;

            fieldInfo.SetValue(dest, fieldInfo.GetValue(source));
        }

        // now try copying properties
        foreach(PropertyInfo propertyInfo in properties) {
            if(toIgnore != null && toIgnore(propertyInfo.Name))
                continue;

            MethodInfo getMethod = propertyInfo.GetGetMethod(true);
            MethodInfo setMethod = propertyInfo.GetSetMethod(true);

            if(getMethod == null || setMethod == null)
                continue;

            setMethod.Invoke(dest, new object[] { getMethod.Invoke(source, null) });
        }

        return true;
    }

    public static void FindAllFields(object instance, Action<string, FieldInfo> forEach) {
        if(instance == null)
            return;

        Type type = instance.GetType();
        FindAllFields(instance, type, forEach);
    }

    /// <summary>
    /// Hands forEach each selected field's current value instead of its FieldInfo.
    /// </summary>
    public static void FindAllFieldValues(object instance, Action<string, object> forEach) {
        FindAllFields(instance, delegate(string s, FieldInfo f) {
            forEach(s, f.GetValue(instance));
        });
    }

    /// <summary>
    /// Uses the runtime type unless forceBaseType is set or it does not derive from baseType. Null
    /// yields null, and the member loops below skip nulls, so null values are absent from the JSON.
    /// </summary>
    public static JSONNode SerializeObject(object instance, Type baseType, bool forceBaseType=false) {
        if(instance == null)
            return null;
        
        Type type = baseType;
        Type realType = instance.GetType();
        if(!forceBaseType && baseType.IsAssignableFrom(realType)) {
            type = realType;
        }

        ObjectSerializer serializer = FindSerializer(type);
        if(serializer != null) {
            return serializer.SerializeObject(instance);
        }

        // Fields then properties, each serialized against its declared type; a failing member is
        // logged and left out while the rest continue.
        if(type.IsClass) {
            // a class which is not serialized and has no special serializer
            JSONClass node = new JSONClass();

            FindAllFields(instance, type, delegate(string name, FieldInfo fieldInfo) {
                try {
                    object o = fieldInfo.GetValue(instance);
                    if(o != null) {
                        node[name] = SerializeObject(o, fieldInfo.FieldType);
                    }
                } catch(System.Exception e) {
                    DebugMelbetix.LogException(e);
                    DebugMelbetix.LogError(string.Format("Caught exception when trying to serialize field {0} in a {1}", name, fieldInfo.FieldType));
                }
            });

            FindAllProperties(instance, type, delegate(string name, PropertyInfo propertyInfo) {
                try {
                    object o = null;
                    MethodInfo getMethodInfo = propertyInfo.GetGetMethod(true);
                    if(getMethodInfo != null) {
                        o =  getMethodInfo.Invoke(instance, null);
                    }

                    if(o != null) {
                        node[name] = SerializeObject(o, propertyInfo.PropertyType);
                    }
                } catch(System.Exception e) {
                    DebugMelbetix.LogException(e);
                    DebugMelbetix.LogError(string.Format("Caught exception when trying to serialize field {0} in a {1}", name, propertyInfo.PropertyType));
                }
            }, true);

            // E.g. a Dog held in a field declared as Animal gets __type set to Dog's full name,
            // which CreateObject and DeserializeObject read back.
            if (type != baseType) {
                node["__type"] = type.FullName;
            }

            return node;
        } else {
            // A struct with no registered serializer cannot be walked and throws.
            throw new Exception(string.Format("No serializer for type (1): {0}", type));
        }
    }

    public static JSONNode SerializeObject(object instance) {
        if(instance == null)
            return null;

        // The runtime type is also the base type here, so the top-level node never gets __type.
        return SerializeObject(instance, instance.GetType());
    }

    /// <summary>
    /// A __type naming a type assignable to type replaces it; an unknown or unrelated name is
    /// logged and the declared type is used.
    /// </summary>
    public static object CreateObject(JSONNode node, Type type) {
        string typeString = (string)node["__type"];
        if (typeString != null) {
            // A full name that is not assembly-qualified resolves only to types in the calling
            // assembly or the core library.
            Type realType = Type.GetType(typeString);
            if (realType != null && type.IsAssignableFrom(realType)) {
                type = realType;
            } else if(realType != null) {
                DebugMelbetix.LogError(string.Format("{0} is not a subclass of {1}", realType, type));
            } else {
                DebugMelbetix.LogError("No such type: " + typeString);
            }
        }

        ObjectSerializer serializer = FindSerializer(type);
        if(serializer != null) {
            return serializer.DeserializeObject(node, type);
        }

        // default, create the object and call DeserializeObject on it
        if(type.IsClass) {
            // a class which is not serialized and has no special serializer
            object newInstance = Activator.CreateInstance(type);
            // Fills the new instance in place; members absent from node keep their constructor
            // values.
            DeserializeObject(newInstance, node);

            return newInstance;
        }

        // A value type with no serializer comes back as null here, whereas SerializeObject throws.
        return null;
    }

    /// <summary>
    /// Fills an existing instance in place; node itself is altered by the key conversion. Selected
    /// names, SerializeWithName keys included, are lowercased before lookup. Members missing from
    /// node keep their current values, and each member's failure is logged without stopping the
    /// others.
    /// </summary>
    public static void DeserializeObject(object instance, JSONNode node) {
        // move all uppercase keys to lowercase
        GameDB.ConvertJSONKeyCase(node);

        FindAllFields(instance, delegate(string name, FieldInfo fieldInfo) {
            // we have to lowercase and differentiate because json names are designed to be:
            // 1) easier to type, 2) shorter, 3) easier for designers to understand
            // aka key = classname, rewardKey = ClassName, gemReward = AcquisitionBoardCellularContainer.Reward.Gems
            name = name.ToLower();
            // E.g. a field named RewardKey is looked up as "rewardkey".
            JSONNode child = node[name];
            if(child != null) {
                try {
                    Type type = fieldInfo.FieldType;
                    string typeString = (string)child["__type"];
                    if(!string.IsNullOrEmpty(typeString)) {
                        Type realType = Type.GetType(typeString, false);
                        if (realType != null && type.IsAssignableFrom(realType)) {
                            type = realType;
                        } else if (realType != null) {
                            DebugMelbetix.LogError(string.Format("{0} is not a subclass of {1}", realType, type));
                        } else {
                            DebugMelbetix.LogError("No such type: " + typeString);
                        }
                    }

                    ObjectSerializer serializer = FindSerializer(type);
                    if(serializer != null) {
                        // The serializer sees which field it fills and that field's present value;
                        // its return value replaces the field even when it is null.
                        serializer.ActiveField = fieldInfo;
                        serializer.ActiveInstance = fieldInfo.GetValue(instance);
                        fieldInfo.SetValue(instance, serializer.DeserializeObject(child, type));
                    } else if (type.IsClass) {
                        // object does NOT have a custom serializer, it must be a class with @Serializable designation
                        object fieldValue = fieldInfo.GetValue(instance);
                        // An existing nested object is reused, so values absent from child
                        // survive; only a null field gets a fresh default instance.
                        if(fieldValue == null) {
                            fieldValue = CreateDefaultInstance(type);
                            fieldInfo.SetValue(instance, fieldValue);
                        }
                        DeserializeObject(fieldValue, child);
                    } else {
                        // Caught below and logged, so one struct field without a serializer does
                        // not stop the others.
                        throw new Exception(string.Format("No serializer for type (2): {0}", type));
                    }
                } catch(System.Exception e) {
                    DebugMelbetix.LogException(e);
                    DebugMelbetix.LogError(string.Format("Caught exception when trying to deserialize {0} in {1}", name, instance.GetType()));
                }
            }
        });

        FindAllProperties(instance, delegate(string name, PropertyInfo propertyInfo) {
            // we have to lowercase and differentiate because json names are designed to be:
            // 1) easier to type, 2) shorter, 3) easier for designers to understand
            // aka key = classname, rewardKey = ClassName, gemReward = AcquisitionBoardCellularContainer.Reward.Gems
            name = name.ToLower();
            JSONNode child = node[name];
            if(child != null) {
                try {
                    Type type = propertyInfo.PropertyType;
                    string typeString = (string)child["__type"];
                    if(!string.IsNullOrEmpty(typeString)) {
                        Type realType = Type.GetType(typeString, false);
                        if (realType != null && type.IsAssignableFrom(realType)) {
                            type = realType;
                        } else if (realType != null) {
                            DebugMelbetix.LogError(string.Format("{0} is not a subclass of {1}", realType, type));
                        } else {
                            DebugMelbetix.LogError("No such type: " + typeString);
                        }
                    }

                    ObjectSerializer serializer = FindSerializer(type);
                    MethodInfo getMethodInfo = propertyInfo.GetGetMethod(true);
                    MethodInfo setMethodInfo = propertyInfo.GetSetMethod(true);
                    if(setMethodInfo != null) {
                        if(serializer != null) {
                            serializer.ActiveProperty = propertyInfo;
                            serializer.ActiveInstance = getMethodInfo != null ? getMethodInfo.Invoke(instance, null) : null;

                            setMethodInfo.Invoke(instance, new object[] { serializer.DeserializeObject(child, type) });
                        } else if (type.IsClass) {
                            // object does NOT have a custom serializer, it must be a class with @Serializable designation
                            object propertyValue = null;
    
                            if(getMethodInfo != null) {
                                propertyValue = getMethodInfo.Invoke(instance, null);
                            }
                            // As with fields, the getter's value is filled in place; only a null
                            // value is replaced, through the setter, by a new instance first.
                            if(propertyValue == null) {
                                propertyValue = CreateDefaultInstance(type);
                                setMethodInfo.Invoke(instance, new object[] { propertyValue });
                            }
                            DeserializeObject(propertyValue, child);
                        } else {
                            throw new Exception(string.Format("No serializer for type (3): {0}", type));
                        }
                    }
                } catch(System.Exception e) {
                    DebugMelbetix.LogException(e);
                    DebugMelbetix.LogError(string.Format("Caught exception when trying to deserialize {0} in {1}", name, instance.GetType()));
                }
            }
        });
    }
}
