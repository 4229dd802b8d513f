namespace Melbetix.Unity.Persist
{
    // A component whose state Persistence writes to a Stream and reads back from one, in the same order.
    public interface ISerializable
    {
        void Serialize(Stream stream);
        /// <summary>
        /// Must mirror Serialize, so a change to one needs the same change to the other.
        /// </summary>
        void Deserialize(Stream stream);
    }
}
