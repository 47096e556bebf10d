/*
 * Holds one product's fixed settings: an id, a name, an activations-per-serial-number count, a
 * multi-activation flag, and PC and Mac flags that each come with an activation file name and
 * path. The constructor sets every value once, and get-only properties read them back.
 */
using System;

namespace RegistrationService {
	public class ProductRecord {
		private int m_id;
		private string m_name;
		private int m_numberOfActivationsPerSerialNumber;

		private bool m_prIsMultiActivations;
		private bool m_prHasPCVersion;
		private string m_prPCActivationFilename;
		private string m_prPCActivationFilePath;
		private bool m_prHasMacVersion;
		private string m_prMacActivationFilename;
		private string m_prMacActivationFilePath;

		public int Id {
			get { return m_id; }
		}

		public string Name {
			get { return m_name; }
		}

		public int NumberOfActivationsPerSerialNumber {
			get { return m_numberOfActivationsPerSerialNumber; }
		}

		public bool UsesComputerGeneratedActivationCodes {
			// Any count of zero or more gives true: 0 or 5 yields true, while -1 or below yields
			// false.
			get { return NumberOfActivationsPerSerialNumber > -1; }
		}

		public bool HasPCVersion {
			get { return m_prHasPCVersion; }
		}

		public bool IsMultiActivations {
			get { return m_prIsMultiActivations; }
		}

		public string PCActivationFilename {
			get { return m_prPCActivationFilename; }
		}

		public string PCActivationFilePath {
			get { return m_prPCActivationFilePath; }
		}

		public bool HasMacVersion {
			get { return m_prHasMacVersion; }
		}

		public string MacActivationFilename {
			get { return m_prMacActivationFilename; }
		}

		public string MacActivationFilePath {
			get { return m_prMacActivationFilePath; }
		}

		/// <summary>
		/// The constructor does no checks, so null strings and any count are stored as given.
		/// isMultiActivations comes last here, not next to the count.
		/// </summary>
		public ProductRecord( int id, string name, int numberOfActivationsPerSerialNumber, bool hasPCVersion, string pcActivationFilename,
			string pcActivationFilePath, bool hasMacVersion, string macActivationFilename, string macActivationFilePath, bool isMultiActivations ) {

			m_id = id;
			m_name = name;
			m_numberOfActivationsPerSerialNumber = numberOfActivationsPerSerialNumber;
			m_prHasPCVersion = hasPCVersion;
			m_prPCActivationFilename = pcActivationFilename;
			m_prPCActivationFilePath = pcActivationFilePath;
			m_prHasMacVersion = hasMacVersion;
			m_prMacActivationFilename = macActivationFilename;
			m_prMacActivationFilePath = macActivationFilePath;
			m_prIsMultiActivations = isMultiActivations;
		}

		public override string ToString() {
			// When Name is null, String.Format formats it as an empty string, so the result is
			// never null.
			return String.Format( "{0}", Name );
		}
	}
}
