/*
 * Declares the storage contract the registration service works through: product lookups,
 * registration records keyed by activation code and product id, serial number records with their
 * activation counts, and multi-activation codes tied to a serial number id.
 */
namespace RegistrationService
{
    public interface IRegistrationDataSource
    {
        ProductRecord GetProductRecord(string productName);
        string[] GetActivationCodesForSerialNumber(int productId, string serialNumber);
        int GetCurrentNumberOfActivationsForSerialNumber(int productId, string serialNumber);
        RegistrationRecord GetRegistrationRecord(string activationCode, int productId);
        /// <summary>
        /// Two overloads insert a registration record, one with a serial number and one without it,
        /// and both return an int.
        /// </summary>
        int InsertRegistrationRecord(string activationCode, string serialNumber, int productId);
        int InsertRegistrationRecord(string activationCode, int productId);
        bool UpdateSerialNumber(RegistrationRecord record, bool resettingSerialNumber);        
        bool UpdateNumberOfActivationsPerSerialnumber(int productId, int numInstallations);
        bool UpdateSerialNumberToValue(RegistrationRecord record); 

        /// <summary>
        /// Has a setter as well as a getter, so callers can supply the connection string after
        /// construction.
        /// </summary>
        string ConnectionString { get; set; }
        ProductRecord[] GetAllProductRecords();
        SerialNumberRecord[] GetAllSerialNumberRecords(int snId);

        /// <summary>
        /// Removal mirrors insertion, with overloads that take or leave out a serial number.
        /// </summary>
        bool RemoveRegistrationRecord(string activationCode, int productId);
        bool RemoveRegistrationRecord(string activationCode, string serialNumber, int productId);
        bool UpdateSerialNumberInfo(SerialNumberRecord snr);
        int getActivationCount(int snId);

        bool AddSerialNumberRecord(string serialNumber, int productId);
        int GetMultiActivatedSerialNumberId(string serialNum);
        MultiActivationCodesRecord GetMultiActivationCodesRecord(string activationCode, int serialId);
        bool AddMultiActivationCodesRecord(string activationCode, int serialId); 
    }
}
