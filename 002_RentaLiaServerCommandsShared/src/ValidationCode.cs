/*
 * Pairs a name with a read-only flag for whether the command should still be processed.
 */
namespace RentaLia.Server.Commands.Shared
{
    public class ValidationCode
    {
        public readonly string Name;
        public readonly bool ShouldProcessCommand;

        /// <summary>
        /// Omitting shouldProcessCommand sets it to false.
        /// </summary>
        public ValidationCode(string name, bool shouldProcessCommand = false)
        {
            Name = name;
            ShouldProcessCommand = shouldProcessCommand;
        }

        /// <summary>
        /// Returns only the name, so the flag doesn't appear in string output.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
