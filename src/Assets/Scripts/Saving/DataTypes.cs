/*
 * Maps the CLR types the binary record format supports to DataType tags, with both directions
 * filled once in the static constructor. GetFromObject uses the runtime type of the instance and
 * passes it to GetFromType. Both methods return DataType.Null for a null argument and for any type
 * that is not registered, so callers get the same tag for both cases.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Melbetix.SuperLucky.Records.Serialization
{
    public static class DataTypes
    {
        /// <summary>
        /// Both maps are written together by RegisterType, so each registered type and its tag
        /// point at each other.
        /// </summary>
        static private Dictionary<Type, DataType> _primitiveTypesByType;
        static private Dictionary<DataType, Type> _typesByPrimitiveType;

        static DataTypes()
        {
            _primitiveTypesByType = new Dictionary<Type, DataType>();
            _typesByPrimitiveType = new Dictionary<DataType, Type>();

            RegisterType<bool>(DataType.Bool);
            RegisterType<byte>(DataType.Byte);
            RegisterType<char>(DataType.Char);
            RegisterType<Int16>(DataType.Short);
            RegisterType<UInt16>(DataType.UShort);
            RegisterType<Int32>(DataType.Int);
            RegisterType<UInt32>(DataType.UInt);
            RegisterType<Int64>(DataType.Long);
            RegisterType<UInt64>(DataType.ULong);
            RegisterType<float>(DataType.Float);
            RegisterType<double>(DataType.Double);
            RegisterType<string>(DataType.String);
            RegisterType<Vector2>(DataType.Vector2);
            RegisterType<Vector3>(DataType.Vector3);
            RegisterType<Vector4>(DataType.Vector4);
            RegisterType<Quaternion>(DataType.Quaternion);
            RegisterType<Matrix4x4>(DataType.Matrix4x4);
            RegisterType<Color>(DataType.Color);
            RegisterType<Color32>(DataType.Color32);
        }

        static private void RegisterType<T>(DataType dataType)
        {
            // Indexer assignment overwrites instead of throwing, so registering a type or tag
            // twice keeps the last pairing.
            _typesByPrimitiveType[dataType] = typeof(T);
            _primitiveTypesByType[typeof(T)] = dataType;
        }

        static public DataType GetFromType(Type type)
        {
            if (type == null)
            {
                return DataType.Null;
            }

            DataType result;
            // The lookup needs an exact Type match, so an enum type or typeof(int?) is not found
            // and falls through to Null.
            if (_primitiveTypesByType.TryGetValue(type, out result))
            {
                return result;
            }

            return DataType.Null;
        }

        static public DataType GetFromObject(object instance)
        {
            if (instance == null)
            {
                return DataType.Null;
            }
            // GetType gives the runtime type, so an int stored in an object variable maps to
            // DataType.Int.
            return GetFromType(instance.GetType());
        }
    }
}
