/*
 * Provides the shared SUCCESS validation code as one static instance.
 */
namespace RentaLia.Server.Commands.Shared
{
	public static class ValidationCodes
	{
		public static ValidationCode SUCCESS = new ValidationCode("SUCCESS", false);
	}
}
