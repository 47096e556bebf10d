/*
 * Outcomes of a registration attempt: one success and six distinct failure causes.
 */
namespace RegistrationService
{
	public enum ERegistrationResult
	{
        # region Public Members
        /// <summary>
        /// Declared first, so it has the value 0 and is the enum's default.
        /// </summary>
        SUCCESS,
        FAILURE_UNKNOWN_ACTIVATION_CODE,
        FAILURE_INVALID_SERIAL_NUMBER,
        FAILURE_SERVER_ERROR,
        FAILURE_INVALID_PRODUCT_NAME,
        FAILURE_NO_REMAINING_ACTIVATIONS,
        FAILURE_UPDATE_ERROR
        #endregion

    }
}
