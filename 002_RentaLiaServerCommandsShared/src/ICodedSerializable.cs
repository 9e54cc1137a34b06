namespace RentaLia.Server.Commands.Shared
{
    // An object that may be serialized into a byte array and derialized into its original state with
    // {Json|Codable}Helper.cs.
    public interface ICodedSerializable
    {
        // The serialized and deserialized form of an object provide a way for its object's type to be
        // determined.
        int Code { get; }
    }
}
