/*
 * Read-only holder for one multi-activation row: the constructor fixes the id, serial-number id
 * and activation code, and nothing shown changes them afterwards.
 */
namespace RegistrationService
{
	/// <summary>
	/// Summary description for MultiActivationCodesRecord.
	/// </summary>
	public class MultiActivationCodesRecord
	{
		private int m_macId;
		private int m_macsnId;
		private string m_macActivationCode;

		public int Id
		{
			get
			{
				return m_macId;
			}
		}
		public int SnId
		{
			get
			{
				return m_macsnId;
			}
		}
		public string ActivationCode
		{
			get
			{
				return m_macActivationCode;
			}
		}

		public MultiActivationCodesRecord(int macId, int macsnId, string macActivationCode)
		{
			m_macId = macId;
			m_macsnId = macsnId;
			m_macActivationCode = macActivationCode;
		}

		public override string ToString()
		{
			// Formats only the activation code, so a list of these records displays as plain
			// codes.
			return string.Format("{0}", ActivationCode);
		}
	}
}
