/*
 * Contract for the activation-limit check, so other rule sets can be substituted.
 */
namespace RegistrationService
{
	public interface IComputerBasedActivationRules
	{
		bool IsRegistrationValid(int currentNumberOfActivations, int numberOfActivationsPerSerialNumber);
	}
}
