/*
 * Allows one more activation only while the used count stays below the per-serial-number limit.
 */
namespace RegistrationService
{
	public class ComputerBasedActivationRules : IComputerBasedActivationRules
	{
		public bool IsRegistrationValid(int currentNumberOfActivations, int numberOfActivationsPerSerialNumber)
		{
			bool retVal = false;

			// With a limit of 3, counts 0 to 2 pass and 3 fails.
			if(currentNumberOfActivations < numberOfActivationsPerSerialNumber)
			{
				retVal = true;
			}

			return retVal;
		}
	}
}
