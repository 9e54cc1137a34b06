namespace RentaLia.Server.Commands.Shared
{
    // Occassionally we need to perform some actions, such as validation, on commands and notifications after they've
    // been deserialized, but without requiring the receiving process from knowing anything about the object's type.
    public interface IDeserializationPostProcessor
    {
        /// <summary>
        /// Called once the object is deserialized, so the receiver can check or finish it without
        /// knowing its concrete type.
        /// </summary>
        void PostProcess();
    }
}
