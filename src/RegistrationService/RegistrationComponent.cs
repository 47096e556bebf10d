using System;

namespace RegistrationService
{
	public class RegistrationComponent
	{
		IRegistrationDataSource m_registrationDataSource;
		IComputerBasedActivationRules m_computerBasedActivationRules;

		public RegistrationComponent(IRegistrationDataSource registrationDataSource, IComputerBasedActivationRules computerBasedActivationRules)
		{
			m_registrationDataSource = registrationDataSource;
			m_computerBasedActivationRules = computerBasedActivationRules;
		}

		public	ERegistrationResult Register(string activationCode, string serialNumber, string productName)
		{
			// A missing argument is reported as a server error, not as a bad product, serial
			// number or code.
			if (activationCode == null || serialNumber == null || productName == null)
			{
				return ERegistrationResult.FAILURE_SERVER_ERROR;
			}

			// Validate the product name.
			ProductRecord productRecord = m_registrationDataSource.GetProductRecord(productName);
			if (productRecord == null)
			{
				return ERegistrationResult.FAILURE_INVALID_PRODUCT_NAME;
			}

			if (productRecord.IsMultiActivations)
			{
				// First Lookup SerialNumberID		
				int snId = m_registrationDataSource.GetMultiActivatedSerialNumberId(activationCode);

				// Verify activationCode exists in SerialNumber table
				if (snId < 0)
				{
					return ERegistrationResult.FAILURE_INVALID_SERIAL_NUMBER;
				}

				// Look for entry in MultiActivationCodeRecord table with snId, snid non unique so this works
				MultiActivationCodesRecord multiActivationCodesRecord = m_registrationDataSource.GetMultiActivationCodesRecord(serialNumber, snId);

				// If yes, return Success, else add line to MultiActivationCodeRecord Table
				if (multiActivationCodesRecord != null)
				{
					return ERegistrationResult.SUCCESS;
				}
				if (m_registrationDataSource.AddMultiActivationCodesRecord(serialNumber, snId))
				{
					return ERegistrationResult.SUCCESS;
				}
				// Any false result from the add is reported as no remaining activations, whatever
				// the cause.
				return ERegistrationResult.FAILURE_NO_REMAINING_ACTIVATIONS;
			}
			else
			{				
				// The lookup uses both code and product, so the same code under another product
				// does not match.
				RegistrationRecord registrationRecord = m_registrationDataSource.GetRegistrationRecord(activationCode, productRecord.Id);
				if (registrationRecord == null)
				{
					if (productRecord.UsesComputerGeneratedActivationCodes)
					{
						// Verify the activation key is legitimate. 
						return InsertComputerGeneratedActivationRecord(activationCode, serialNumber, productRecord);
					}
					else
					{
						return ERegistrationResult.FAILURE_UNKNOWN_ACTIVATION_CODE;
					}
				}

				// Check whether there is an existing serial number.
				if (registrationRecord.SerialNumber == null)
				{
					// If the product record uses computer generated activation codes, we should always have a serial
					// number from start.
					if (productRecord.UsesComputerGeneratedActivationCodes)
					{
						return ERegistrationResult.FAILURE_SERVER_ERROR;
					}
					else
					{
						// The first caller to register a code without a serial number claims it
						// for that serial number.
						registrationRecord.SerialNumber = serialNumber;
						if (m_registrationDataSource.UpdateSerialNumber(registrationRecord, false))
						{
							return ERegistrationResult.SUCCESS;
						}
						else
						{
							return ERegistrationResult.FAILURE_UPDATE_ERROR;
						}
					}
				}
				else
				{
					// Check whether the record serial number is valid.
					if (serialNumber.Equals(registrationRecord.SerialNumber))
					{
						return ERegistrationResult.SUCCESS;
					}
					else
					{
						// A mismatched serial number is refused unless the product uses
						// computer-generated codes. Then the activation may move to the new serial
						// number.
						ERegistrationResult registrationResult = ERegistrationResult.FAILURE_INVALID_SERIAL_NUMBER;

						// For computer based activation, make our best attempt to insert a new row with a different serial number.
						if (productRecord.UsesComputerGeneratedActivationCodes)
						{
							registrationResult = InsertComputerGeneratedActivationRecord(activationCode, serialNumber, productRecord, true, registrationRecord.SerialNumber);
						}
						return registrationResult;
					}
				}
			}
		}

		private ERegistrationResult InsertComputerGeneratedActivationRecord(string activationCode, string serialNumber, ProductRecord productRecord)
		{
			return InsertComputerGeneratedActivationRecord(activationCode, serialNumber, productRecord, false, null);
		}

		/// <summary>
		/// The limit is checked before anything is removed. A refused move leaves the earlier
		/// registration in place.
		/// </summary>
		private ERegistrationResult InsertComputerGeneratedActivationRecord(string activationCode, string serialNumber, ProductRecord productRecord, bool deletePreviousActivation, string previousSerialNumber)
		{
			// The count is per serial number within the product, not per activation code.
			int currentNumberOfActivations = m_registrationDataSource.GetCurrentNumberOfActivationsForSerialNumber(productRecord.Id, serialNumber);
			if (m_computerBasedActivationRules.IsRegistrationValid(currentNumberOfActivations, productRecord.NumberOfActivationsPerSerialNumber))
			{
				if (deletePreviousActivation)
				{
					// This may or may not remove a serial number from the registration table that did not exist in the serial number table.
					// We don't care.
					m_registrationDataSource.RemoveRegistrationRecord(activationCode, previousSerialNumber, productRecord.Id);
				}
				m_registrationDataSource.InsertRegistrationRecord(activationCode, serialNumber, productRecord.Id);
				return ERegistrationResult.SUCCESS;
			}
			else
			{
				return ERegistrationResult.FAILURE_INVALID_SERIAL_NUMBER;
			}
		}
	}
}
