namespace Melbetix.SuperLucky.Records
{
    // Something whose state is written to and read back from a record's ObjectTable, in the same order both ways.
    public interface ISerializeToObjectTable
    {
        void SerializeToObjectTable(ObjectTable.AccessStream stream);
    }
}
