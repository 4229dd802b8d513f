// The primitive value types a record can hold, as DataTypes maps them and the binary and JSON record serializers write them.
namespace Melbetix.SuperLucky.Records.Serialization
{
    public enum DataType : byte
    {
        Null,
        Bool,
        Byte,
        Char,
        Short,
        UShort,
        Int,
        UInt,
        Long,
        ULong,
        Float,
        Double,
        String,
        Vector2,
        Vector3,
        Vector4,
        Quaternion,
        Matrix4x4,
        Color,
        Color32,
        INVALIDTYPE
    }
}
