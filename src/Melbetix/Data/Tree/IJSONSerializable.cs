using SimpleJSON;

namespace Melbetix.Data.Tree
{
    // An object that writes itself to a JSON node and reads itself back from one (JSONSerializableSerializer).
    public interface IJSONSerializable
    {
        JSONNode SerializeJSON();
        void DeserializeJSON(JSONNode node);
    }
}
