/*
 * Holds one registration entry as four mutable fields (id, activation code, serial number and
 * product id) and treats two entries as equal only when all four match.
 */
namespace RegistrationService
{   
	public class RegistrationRecord
	{
		
		#region -Private Members-
		private int m_id;
		private string m_activationCode;
		private string m_serialNumber;
		private int m_productId;		
		#endregion


		#region -Public Properties-

		public int Id
		{
			get{ return m_id;}
			set{ m_id = value;}
		}

		public string  ActivationCode
		{
			get{ return m_activationCode;}
			set{ m_activationCode = value;}
		}
		
		public string  SerialNumber
		{
			get{ return m_serialNumber;}
			set{ m_serialNumber = value;}
		}
				
		public int  ProductId
		{
			get{ return m_productId;}
			set{ m_productId = value;}
		}
				    
		#endregion

		#region -Constructor-
		/// <summary>
		/// Assigns through the public properties, which write straight to the backing fields.
		/// </summary>
		public RegistrationRecord(int id, string activationCode, string serialNumber, int productId)
		{
            Id = id;
            ActivationCode = activationCode;
            SerialNumber = serialNumber;
            ProductId = productId;
		}
		#endregion

        public override bool Equals(object obj)
        { 
            // The as cast yields null for a null or non-RegistrationRecord argument, so Equals
            // returns false for them. The activation code is compared through the instance Equals,
            // so this record's code must not be null, while the serial number goes through static
            // string.Equals and may be null on either side.
            RegistrationRecord registrationRecord = obj as RegistrationRecord;

            // Compare every single member of one object to each other and return the result
            return (registrationRecord != null &&
                this.m_id.Equals(registrationRecord.m_id) &&
                this.m_activationCode.Equals(registrationRecord.m_activationCode) &&
                string.Equals(this.m_serialNumber, registrationRecord.m_serialNumber) &&
                this.m_productId.Equals(registrationRecord.m_productId));
        }
	}
	
}
