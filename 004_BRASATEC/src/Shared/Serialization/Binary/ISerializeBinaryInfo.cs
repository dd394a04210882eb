namespace BRASATEC.Shared.Serialization.Binary
{
    /// <summary>
    /// A store of binary items addressed by a path of keys.
    /// </summary>
    public interface ISerializeBinaryInfo
    {
        bool ContainsData(params string[] keys);

        void RemoveData(params string[] keys);

        byte[] GetData(params string[] keys);

        void SetData(byte[] data, params string[] keys);
    }
}
