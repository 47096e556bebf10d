/*
 * Holds one serial-number row (its id, product id, serial number, activation limit and customer
 * name) as passed to the constructor; only the limit and the customer name can be changed
 * afterwards, and ToString shows just the serial number.
 */
namespace RegistrationService
{
	/// <summary>
	/// Summary description for SerialNumberRecord.
	/// </summary>
	public class SerialNumberRecord
	{
		private int m_snId;
		private int m_snprId;
		private int m_snMaxActivations;
		private string m_snSerialNumber;
		private string m_snCustomerName;

		public int Id
		{
			get
			{
				return m_snId;
			}
		}
        public int prId
		{
			get
			{
				return m_snprId;
			}
		}
		public int maxActivations
		{
			get
			{
				return m_snMaxActivations;
			}
			set
			{
				m_snMaxActivations = value;
			}
		}
		public string serialNumber
		{
			get
			{
				return m_snSerialNumber;
			}
		}
		public string customerName
		{
			get
			{
				return m_snCustomerName;
			}
			set
			{
				m_snCustomerName = value;
			}
		}

		/// <summary>
		/// Arguments arrive as id, product id, serial number, limit and name, which differs from
		/// the order the fields are declared in.
		/// </summary>
		public SerialNumberRecord(int snId, int snprId, string snSerialNumber, int snMaxActivations, string snCustomerName)
		{
			m_snId = snId;
			m_snprId = snprId;
			m_snSerialNumber = snSerialNumber;
			m_snMaxActivations = snMaxActivations;
			m_snCustomerName = snCustomerName;
		}

		public override string ToString()
		{
			return string.Format("{0}", serialNumber);
		}
	}
}
