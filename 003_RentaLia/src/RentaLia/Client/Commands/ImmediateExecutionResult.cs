/*
 * Pairs a ValidationCode with the promise of a typed result; both are set once in the constructor
 * and are read-only outside.
 */
using RSG;
using RentaLia.Server.Commands.Shared;

namespace RentaLia.Client.Commands
{
    public class ImmediateExecutionResult<T>
    {
        public ImmediateExecutionResult(ValidationCode validationCode, IPromise<T> promise)
        {
            ValidationCode = validationCode;
            Promise = promise;
        }

        public ValidationCode ValidationCode { get; private set; }

        public IPromise<T> Promise { get; private set; }
    }
}
