/*
 * Pairs a command's validation code with its promise; if validation fails, the queue never settles
 * that promise.
 */
using RentaLia.Server.Commands.Shared;
using RSG;

namespace RentaLia.Client.Commands
{
    public class ExecutionResult
    {
        public ExecutionResult(ValidationCode validationCode, IPromise promise)
        {
            ValidationCode = validationCode;
            Promise = promise;
        }

        public ValidationCode ValidationCode { get; private set; }
        public IPromise Promise { get; private set; }
    }
}
