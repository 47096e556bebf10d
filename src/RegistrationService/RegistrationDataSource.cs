using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;

namespace RegistrationService
{
    /// <summary>
    /// Implementation of the IRegistrationDataSource.
    /// </summary>
    public class RegistrationDataSource : IRegistrationDataSource
    {
        #region Fields

        // ActivationCodes Table Columns
        private const string TABLE_ACTIVATIONCODES                          = "ActivationCodes";
        /// <summary>
        /// These names are formatted into SQL text and also used in GetOrdinal lookups, so each
        /// must match the schema exactly.
        /// </summary>
        private const string COL_ACTIVATIONCODES_ID                         = "acId";
        private const string COL_ACTIVATIONCODES_ACTIVATIONCODE             = "acActivationCode";
        private const string COL_ACTIVATIONCODES_SERIALNUMBER               = "acSerialNumber";
        private const string COL_ACTIVATIONCODES_PRODUCTID                  = "acprId";

        // Products Table Columns
        private const string TABLE_PRODUCTS                                 = "Products";
        private const string COL_PRODUCTS_ID                                = "prId";
        private const string COL_PRODUCTS_NAME                              = "prName";
        /// <summary>
        /// A NULL value here is read as -1.
        /// </summary>
        private const string COL_PRODUCTS_NUMBER_OF_ACTIVATIONS_PER_SERIALNUMBER  = "prNumberOfActivationsPerSerialNumber";
        private const string COL_PRODUCTS_HAS_PC_VERSION                    = "prHasPCVersion";
        private const string COL_PRODUCTS_PC_ACTIVATION_FILENAME            = "prPCActivationFilename";
        private const string COL_PRODUCTS_PC_ACTIVATION_FILE_PATH           = "prPCActivationFilePath";
        private const string COL_PRODUCTS_HAS_MAC_VERSION                   = "prHasMacVersion";
        private const string COL_PRODUCTS_MAC_ACTIVATION_FILENAME           = "prMacActivationFilename";
        private const string COL_PRODUCTS_MAC_ACTIVATION_FILE_PATH          = "prMacActivationFilePath";
        private const string COL_PRODUCTS_IS_MULTI_ACTIVATION               = "prIsMultiActivations";
        
        // MultiActivatedSerialNumbers Table Columns
        private const string TABLE_MULTI_SERIAL_NUMBERS                     = "MultiActivatedSerialNumbers";
        private const string COL_MULTI_SERIAL_NUMBERS_ID                    = "snId";
        private const string COL_MULTI_SERIAL_NUMBERS_PRODUCT_ID            = "snprId";
        private const string COL_MULTI_SERIAL_NUMBERS_SERIAL_NUMBER         = "snSerialNumber";
        /// <summary>
        /// Compared against the number of rows in MultiActivationCodes before a new code is added.
        /// </summary>
        private const string COL_MULTI_SERIAL_NUMBERS_MAX_ACTIVATIONS       = "snMaxActivations";
        private const string COL_MULTI_SERIAL_NUMBERS_CUSTOMER_NAME         = "snCustomerName";

        // MultiActivationCodes Table Columns
        private const string TABLE_MULTI_ACTIVATION_CODES                   = "MultiActivationCodes";
        private const string COL_MULTI_ACTIVATION_CODES_ID                  = "macId";
        /// <summary>
        /// Holds the snId of the serial number a code belongs to. getActivationCount counts rows by
        /// this column.
        /// </summary>
        private const string COL_MULTI_ACTIVATION_CODES_SN_ID               = "macsnId";
        private const string COL_MULTI_ACTIVATION_CODES_ACTIVATION_CODE     = "macActivationCode";

        // Null in Db
        private const string NULL = "NULL";
        
               
        private string m_connectionString;

        #endregion

        #region Constructors
        /// <summary>
        /// Constructor to create an instance of this data source.
        /// </summary>
        /// <param name="connectionString">Connection string. See <see cref="ConnectionString"/></param>
        public RegistrationDataSource(string connectionString)
        {
            // The string is stored as given. Each method opens and disposes its own connection
            // with it.
            ConnectionString = connectionString;
        }

        /// <summary>
        /// Constructor to create an instance of this data source.
        /// This constructor is intended for use by a mocking framework.
        /// </summary>
        protected RegistrationDataSource()
        {
        }

        #endregion
        
        #region Properties

        /// <summary>
        /// Gets or sets the connection string to be used by the data source to connect
        /// to the underlying data provide (DBMS).  For SQL Server, this string should match
        /// the standard SQL Server connection string format.  See SqlConnection.ConnectionString.
        /// </summary>
        public string ConnectionString
        {
            get
            {
                return m_connectionString;
            }
            set
            {
                m_connectionString = value;
            }
        }

        #endregion
        
        private static SqlParameter CreateStringParameter(string name, string value)
        {
            SqlParameter parameter = new SqlParameter(name, SqlDbType.NVarChar);
            // A null value is sent as an empty string, never as NULL, so a WHERE comparison built
            // with this helper never matches rows whose column is NULL.
            parameter.Value = value ?? string.Empty;
            return parameter;
        }

        private static SqlParameter CreateOptionalStringParameter(string name, string value)
        {
            SqlParameter parameter = new SqlParameter(name, SqlDbType.NVarChar);
            // Maps empty to NULL and null to empty: an empty string is stored as SQL NULL, while a
            // null reference becomes an empty string. This is the reverse of what
            // CreateProductRecordFromReader does when it turns NULL file names into empty strings,
            // so those names survive a read and re-insert unchanged.
            parameter.Value = value == string.Empty ? (object)DBNull.Value : value ?? string.Empty;
            return parameter;
        }

        /// <summary>
        /// Removes a registration record from the underlying data source.
        /// </summary>
        /// <param name="activationCode">A record's activation code identifying it.</param>
        /// <param name="productId">A valid product Id.</param>
        /// <returns>True if a record was found and removed, false otherwise.</returns>
        public virtual bool RemoveRegistrationRecord(string activationCode, int productId)
        {
            // Only the string value goes through a parameter. The int product id is formatted into
            // the command text.
            string strCommand = string.Format("DELETE FROM {0} WHERE {1} = @activationCode AND {2} = {3}"
                , TABLE_ACTIVATIONCODES
                , COL_ACTIVATIONCODES_ACTIVATIONCODE
                , COL_ACTIVATIONCODES_PRODUCTID
                , productId);

            bool bRecordFoundAndRemoved = false;

            using (SqlConnection sqlConn = new SqlConnection(m_connectionString))
            {
                using (SqlCommand sqlCommand = new SqlCommand(strCommand))
                {
                    sqlCommand.Parameters.Add(CreateStringParameter("@activationCode", activationCode));
                    sqlConn.Open();
                    sqlCommand.Connection = sqlConn;
                
                    // Issue command and get number of rows delete back
                    int rowsAffected = sqlCommand.ExecuteNonQuery();
                    // Any positive count means success. Every row matching both the code and the
                    // product is deleted, not just one.
                    bRecordFoundAndRemoved = rowsAffected > 0;
                }
            }

            return bRecordFoundAndRemoved;
        }
        
        /// <summary>
        /// Removes a registration record from the underlying data source.
        /// </summary>
        /// <param name="activationCode">A record's activation code identifying it.</param>
        /// <param name="serialNumber">A record's serial number.</param>
        /// <param name="productId">A valid product Id.</param>
        /// <returns>True if a record was found and removed, false otherwise.</returns>
        public virtual bool RemoveRegistrationRecord(string activationCode, string serialNumber, int productId)
        {
            // Because CreateStringParameter turns a null serial into an empty string, this
            // overload never removes rows whose serial number is NULL; the other overload is
            // needed for those.
            string strCommand = string.Format("DELETE FROM {0} WHERE {1} = @activationCode AND {2} = @serialNumber AND {3} = {4}"
                , TABLE_ACTIVATIONCODES
                , COL_ACTIVATIONCODES_ACTIVATIONCODE
                , COL_ACTIVATIONCODES_SERIALNUMBER
                , COL_ACTIVATIONCODES_PRODUCTID
                , productId);

            bool bRecordFoundAndRemoved = false;

            using (SqlConnection sqlConn = new SqlConnection(m_connectionString))
            {
                using (SqlCommand sqlCommand = new SqlCommand(strCommand))
                {
                    sqlCommand.Parameters.Add(CreateStringParameter("@activationCode", activationCode));
                    sqlCommand.Parameters.Add(CreateStringParameter("@serialNumber", serialNumber));
                    sqlConn.Open();
                    sqlCommand.Connection = sqlConn;
                
                    // Issue command and get number of rows delete back
                    int rowsAffected = sqlCommand.ExecuteNonQuery();
                    bRecordFoundAndRemoved = rowsAffected > 0;
                }
            }

            return bRecordFoundAndRemoved;
        }

        /// <summary>
        /// Retrieves the id of a serial number
        /// </summary>
        /// <param name="serialNum">A serial number.</param>
        /// <returns>Id of the serial number, or -1 if not found.</returns>
        public virtual int GetMultiActivatedSerialNumberId(string serialNum)
        {
            string strCommand = string.Format("SELECT {0} FROM {1} WHERE {2} = @serialNumber"
                , COL_MULTI_SERIAL_NUMBERS_ID
                , TABLE_MULTI_SERIAL_NUMBERS
                , COL_MULTI_SERIAL_NUMBERS_SERIAL_NUMBER);

            int serialNumberId = -1;

            using (SqlConnection sqlConn = new SqlConnection(m_connectionString))
            {
                using (SqlCommand sqlCommand = new SqlCommand(strCommand))
                {
                    sqlCommand.Parameters.Add(CreateStringParameter("@serialNumber", serialNum));
                    sqlConn.Open();
                    sqlCommand.Connection = sqlConn;
                    using (SqlDataReader sqlReader = sqlCommand.ExecuteReader())
                    {
                        if (sqlReader.Read())
                        {
                            // Only the first matching row is read. Without ORDER BY, duplicate
                            // serial numbers give an unspecified one of their ids. -1 means no row
                            // matched.
                            serialNumberId = sqlReader.GetInt32(sqlReader.GetOrdinal(COL_MULTI_SERIAL_NUMBERS_ID));
                        }
                    }
                }
            }

            return serialNumberId;
        }

        /// <summary>
        /// Retrieves the registration record associated with the specified activation code and
        /// product id if found.  Returns a null reference otherwise.
        /// </summary>
        /// <param name="activationCode">An activation code assigned to a registration record.</param>
        /// <param name="productId">A valid product id.</param>
        /// <returns>The RegistrationRecord containing the result of the search, or a null reference if not found.</returns>
        public virtual RegistrationRecord GetRegistrationRecord(string activationCode, int productId)
        {
            // If several rows share the code and product, only the first one read is returned.
            string strCommand = string.Format("SELECT {0}, {1}, {2}, {3} FROM {4} WHERE {1} = @activationCode AND {3} = {5}"
                , COL_ACTIVATIONCODES_ID
                , COL_ACTIVATIONCODES_ACTIVATIONCODE
                , COL_ACTIVATIONCODES_SERIALNUMBER
                , COL_ACTIVATIONCODES_PRODUCTID
                , TABLE_ACTIVATIONCODES
                , productId);

            using (SqlConnection sqlConn = new SqlConnection(m_connectionString))
            {
                using (SqlCommand sqlCommand = new SqlCommand(strCommand))
                {
                    sqlCommand.Parameters.Add(CreateStringParameter("@activationCode", activationCode));
                    sqlConn.Open();
                    sqlCommand.Connection = sqlConn;
                    using (SqlDataReader sqlReader = sqlCommand.ExecuteReader())
                    {
                        if (sqlReader.Read())
                        {
                            string strSerialNumber = null;

                            int serialNumberOrdinal = sqlReader.GetOrdinal(COL_ACTIVATIONCODES_SERIALNUMBER);
                            if (!sqlReader.IsDBNull(serialNumberOrdinal))
                            {
                                strSerialNumber = sqlReader.GetString(serialNumberOrdinal);
                            }
                
                            // The serial number may be NULL and becomes a null reference. The id,
                            // code and product id are read without a NULL check.
                            RegistrationRecord regRecord = new RegistrationRecord(sqlReader.GetInt32(sqlReader.GetOrdinal(COL_ACTIVATIONCODES_ID)),
                            sqlReader.GetString(sqlReader.GetOrdinal(COL_ACTIVATIONCODES_ACTIVATIONCODE)),
                            strSerialNumber,
                            sqlReader.GetInt32(sqlReader.GetOrdinal(COL_ACTIVATIONCODES_PRODUCTID)));

                            return regRecord;
                        }
                    }
                }
            }

            // Failure
            return null;
        }

        /// <summary>
        /// Pulls the product record based on the given product name.
        /// </summary>
        /// <param name="productName">Product name of the target record.</param>
        /// <returns></returns>
        public ProductRecord GetProductRecord(string productName)
        {
            // The full column set is selected because CreateProductRecordFromReader looks up every
            // Products column by name. A narrower select list would make GetOrdinal throw.
            string strCommand = String.Format("SELECT * FROM {0} WHERE {1} = @productName", TABLE_PRODUCTS, COL_PRODUCTS_NAME);

            using (SqlConnection sqlConn = new SqlConnection(m_connectionString))
            {
                using (SqlCommand sqlCommand = new SqlCommand(strCommand))
                {
                    sqlCommand.Parameters.Add(CreateStringParameter("@productName", productName));
                    sqlConn.Open();
                    sqlCommand.Connection = sqlConn;
                    using (SqlDataReader sqlReader = sqlCommand.ExecuteReader())
                    {
                        if(sqlReader.Read())
                        {
                            return CreateProductRecordFromReader(sqlReader);
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Updates the product's NumberOfActivationsPerSerialNumber
        /// </summary>
        /// <param name="productId">Valid product id</param>
        /// <param name="numInstallations">new value for NumberOfActivationsPerSerialNumber</param>
        /// <returns>true if the record was found and updated</returns>
        public virtual bool UpdateNumberOfActivationsPerSerialnumber(int productId, int numInstallations)
        {
            // numInstallations is formatted into the SQL text as a number and is not
            // range-checked, so zero or negative values are written as given.
            string strCommand = string.Format("UPDATE {0} SET {1} = {2} WHERE {3} = {4}"
                , TABLE_PRODUCTS
                , COL_PRODUCTS_NUMBER_OF_ACTIVATIONS_PER_SERIALNUMBER
                , numInstallations
                , COL_PRODUCTS_ID
                , productId);

            bool bRecordFoundAndUpdated = false;

            using (SqlConnection sqlConn = new SqlConnection(m_connectionString))
            {
                using (SqlCommand sqlCommand = new SqlCommand(strCommand))
                {
                    sqlConn.Open();
                    sqlCommand.Connection = sqlConn;
                
                    // Issue command and get number of rows updated back
                    int rowsAffected = sqlCommand.ExecuteNonQuery();
                    bRecordFoundAndUpdated = rowsAffected > 0;
                }
            }

            return bRecordFoundAndUpdated;
        }

        /// <summary>
        /// Updates the serial number by ID
        /// </summary>
        /// <param name="snr">Serial number record to update.</param>
        /// <returns>true if the record was found and updated</returns>
        public virtual bool UpdateSerialNumberInfo(SerialNumberRecord snr)
        {
            // Any exception is swallowed and reported as false, so a database error cannot be told
            // apart from "no row with this id".
            try
            {
                // maxActivations and Id are formatted into the SQL text as numbers. A null
                // customer name is stored as an empty string.
                string strCommand = string.Format("UPDATE {0} SET {1} = {2}, {3} = @customerName WHERE {4} = {5}"
                , TABLE_MULTI_SERIAL_NUMBERS
                , COL_MULTI_SERIAL_NUMBERS_MAX_ACTIVATIONS
                , snr.maxActivations
                , COL_MULTI_SERIAL_NUMBERS_CUSTOMER_NAME
                , COL_MULTI_SERIAL_NUMBERS_ID
                , snr.Id);

                bool bRecordFoundAndUpdated = false;

                using (SqlConnection sqlConn = new SqlConnection(m_connectionString))
                {
                    using (SqlCommand sqlCommand = new SqlCommand(strCommand))
                    {
                        sqlCommand.Parameters.Add(CreateStringParameter("@customerName", snr.customerName));
                        sqlConn.Open();
                        sqlCommand.Connection = sqlConn;
                
                        // Issue command and get number of rows updated back
                        int rowsAffected = sqlCommand.ExecuteNonQuery();
                        bRecordFoundAndUpdated = rowsAffected > 0;
                    }
                }

                return bRecordFoundAndUpdated;
            }
            catch (Exception)
            {
                return false;
            }

        }

        /// <summary>
        /// Gets the number of activation codes for a serial number
        /// </summary>
        /// <param name="snId">A serial number Id</param>
        /// <returns>the number of activation codes for the provided serial number Id</returns>
        public virtual int getActivationCount(int snId)
        {
            // Any exception returns 0, which callers cannot tell apart from a serial with no
            // codes.
            try
            {
                string strCommand = string.Format("SELECT count(*) FROM {0} where ({1} = {2})",
                    TABLE_MULTI_ACTIVATION_CODES,
                    COL_MULTI_ACTIVATION_CODES_SN_ID,
                    snId);
                using (SqlConnection sqlConn = new SqlConnection(m_connectionString))
                {
                    using (SqlCommand sqlCommand = new SqlCommand(strCommand))
                    {
                        sqlConn.Open();
                        sqlCommand.Connection = sqlConn;

                        int result = System.Convert.ToInt32(sqlCommand.ExecuteScalar());

                        return result;
                    }
                }
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Adds a new serial number
        /// </summary>
        /// <param name="serialNumber">Serial number to add</param>
        /// <param name="productId">Valid product Id.</param>
        /// <returns>True if the serial number was added, false otherwise.</returns>
        public virtual bool AddSerialNumberRecord(string serialNumber, int productId)
        {
            try
            {
                // A new serial number starts with a maximum of 1 activation and an empty customer
                // name. The trailing SELECT returns the new identity.
                string strCommand = string.Format("INSERT INTO {0} ({1}, {2}, {3}, {4}) VALUES ({5}, @serialNumber, 1, ''); SELECT CAST(scope_identity() AS int)"
                , TABLE_MULTI_SERIAL_NUMBERS
                , COL_MULTI_SERIAL_NUMBERS_PRODUCT_ID
                , COL_MULTI_SERIAL_NUMBERS_SERIAL_NUMBER
                , COL_MULTI_SERIAL_NUMBERS_MAX_ACTIVATIONS
                , COL_MULTI_SERIAL_NUMBERS_CUSTOMER_NAME
                , productId);

                using (SqlConnection sqlConn = new SqlConnection(m_connectionString))
                {
                    using (SqlCommand sqlCommand = new SqlCommand(strCommand))
                    {
                        sqlCommand.Parameters.Add(CreateStringParameter("@serialNumber", serialNumber));
                        sqlConn.Open();
                        sqlCommand.Connection = sqlConn;
                        // Returns true only when the returned identity is greater than zero. Any
                        // exception, including a failed insert, yields false.
                        return (System.Convert.ToInt32(sqlCommand.ExecuteScalar()) > 0);
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Create a ProductRecord from a data reader.
        /// </summary>
        /// <param name="reader">Reader containing a ProductRecord.</param>
        /// <returns></returns>
        private ProductRecord CreateProductRecordFromReader(SqlDataReader reader)
        {
            int numberOfActivationsPerSerialNumberOrdinal = reader.GetOrdinal(COL_PRODUCTS_NUMBER_OF_ACTIVATIONS_PER_SERIALNUMBER);
            // A NULL limit is read as -1. InsertProductRecord writes any value that is not above
            // -1 back as NULL, so -1 round-trips to NULL.
            int numberOfActivationsPerSerialNumber = reader.IsDBNull(numberOfActivationsPerSerialNumberOrdinal) ? -1 : reader.GetInt32(numberOfActivationsPerSerialNumberOrdinal);
        
            int pcActivationFilenameOrdinal = reader.GetOrdinal(COL_PRODUCTS_PC_ACTIVATION_FILENAME);
            string pcActivationFilename = reader.IsDBNull(pcActivationFilenameOrdinal) ? string.Empty : reader.GetString(pcActivationFilenameOrdinal);

            int pcActivationFilePathOrdinal = reader.GetOrdinal(COL_PRODUCTS_PC_ACTIVATION_FILE_PATH);
            string pcActivationFilePath = reader.IsDBNull(pcActivationFilePathOrdinal) ? string.Empty : reader.GetString(pcActivationFilePathOrdinal);

            int macActivationFilenameOrdinal = reader.GetOrdinal(COL_PRODUCTS_MAC_ACTIVATION_FILENAME);
            string macActivationFilename = reader.IsDBNull(macActivationFilenameOrdinal) ? string.Empty : reader.GetString(macActivationFilenameOrdinal);

            int macActivationFilePathOrdinal = reader.GetOrdinal(COL_PRODUCTS_MAC_ACTIVATION_FILE_PATH);
            string macActivationFilePath = reader.IsDBNull(macActivationFilePathOrdinal) ? string.Empty : reader.GetString(macActivationFilePathOrdinal);

            // These columns are cast directly, so a NULL in any of them throws
            // InvalidCastException instead of falling back to a default.
            int prId = (int)reader[COL_PRODUCTS_ID];
            string prName = (string)reader[COL_PRODUCTS_NAME];
            bool hasPCVersion = (bool)reader[COL_PRODUCTS_HAS_PC_VERSION];
            bool hasMacVersion = (bool)reader[COL_PRODUCTS_HAS_MAC_VERSION];

            // A missing column or a NULL value makes the lookup or the cast throw; the exception
            // is caught, its message is written to the console, and the product is treated as not
            // multi-activation.
            bool bIsMultiActivations = false;
            try
            {
                bIsMultiActivations = (bool)reader[COL_PRODUCTS_IS_MULTI_ACTIVATION];
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.Message);
            }
            
            // Return a new product
            return new ProductRecord(prId, prName, numberOfActivationsPerSerialNumber, hasPCVersion, pcActivationFilename, pcActivationFilePath, hasMacVersion, macActivationFilename, macActivationFilePath, bIsMultiActivations);
        }
        /// <summary>
        /// Create a SerialNumberRecord from a data reader.
        /// </summary>
        /// <param name="reader">Reader containing a SerialNumberRecord.</param>
        /// <returns></returns>
        private SerialNumberRecord CreateSerialNumberRecordFromReader(SqlDataReader reader)
        {
            // Return a new serial number record
            return new SerialNumberRecord((int)reader[COL_MULTI_SERIAL_NUMBERS_ID], (int)reader[COL_MULTI_SERIAL_NUMBERS_PRODUCT_ID], (string)reader[COL_MULTI_SERIAL_NUMBERS_SERIAL_NUMBER], (int)reader[COL_MULTI_SERIAL_NUMBERS_MAX_ACTIVATIONS], (string)reader[COL_MULTI_SERIAL_NUMBERS_CUSTOMER_NAME]);
        }

        /// <summary>
        /// Get all of the activation codes for a product/serialnumber (not including multi-activation codes).
        /// </summary>
        /// <param name="productId">Id of a product</param>
        /// <param name="serialNumber">A serial number.</param>
        /// <returns>A string = array with all the activation codes.</returns>
        public string[] GetActivationCodesForSerialNumber(int productId, string serialNumber)
        {
            string strCommand = string.Format("SELECT {0} FROM {1} WHERE {2} = {3} AND {4} = @serialNumber"
                , COL_ACTIVATIONCODES_ACTIVATIONCODE
                , TABLE_ACTIVATIONCODES
                , COL_ACTIVATIONCODES_PRODUCTID
                , productId
                , COL_ACTIVATIONCODES_SERIALNUMBER);

            using (SqlConnection sqlConn = new SqlConnection(m_connectionString))
            {
                using (SqlCommand sqlCommand = new SqlCommand(strCommand))
                {
                    sqlCommand.Parameters.Add(CreateStringParameter("@serialNumber", serialNumber));
                    sqlConn.Open();
                    sqlCommand.Connection = sqlConn;

                    // Build a list of the activation codes
                    using (SqlDataReader sqlReader = sqlCommand.ExecuteReader())
                    {
                        ArrayList acs = new ArrayList();

                        int prActCodesOrdinal = sqlReader.GetOrdinal(COL_ACTIVATIONCODES_ACTIVATIONCODE);
                        while (sqlReader.Read())
                        {
                            // GetString throws if an activation code is NULL.
                            acs.Add(sqlReader.GetString(prActCodesOrdinal));
                        }

                        // Returns an empty array, not null, when the serial has no codes.
                        string[] actCodesArray = (string[])acs.ToArray(typeof(string));
                        return actCodesArray;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the number of activation codes associate with a particular serial number.
        /// </summary>
        /// <param name="productId">Valid product id.</param>
        /// <param name="serialNumber">A serial number for the activation code.</param>
        /// <returns>The number of activation codes that exist for the specified serial number</returns>
        public int GetCurrentNumberOfActivationsForSerialNumber(int productId, string serialNumber)
        {
            // This loads every matching code only to count them. Codes in MultiActivationCodes are
            // not included.
            return GetActivationCodesForSerialNumber(productId, serialNumber).Length;
        }

        /// <summary>
        /// Inserts a registration record into the underlying data provider.
        /// </summary>
        /// <param name="activationCode">Activation code to register.</param>
        /// <param name="serialNumber">Serial number of the activation code.</param>
        /// <param name="productId">Valid product id.</param>
        /// <returns>The id of the record that was inserted.</returns>
        public int InsertRegistrationRecord(string activationCode, string serialNumber, int productId)
        {
            // A null serialNumber is stored as an empty string, not NULL, so the guarded
            // UpdateSerialNumber can no longer assign a serial to this row.
            string strCommand = string.Format("INSERT INTO {0} ({1}, {2}, {3}) VALUES (@activationCode, @serialNumber, {4})"
                , TABLE_ACTIVATIONCODES
                , COL_ACTIVATIONCODES_ACTIVATIONCODE
                , COL_ACTIVATIONCODES_SERIALNUMBER
                , COL_ACTIVATIONCODES_PRODUCTID
                , productId);
            
            return InsertRegistrationRecordCommon(strCommand
                , CreateStringParameter("@activationCode", activationCode)
                , CreateStringParameter("@serialNumber", serialNumber));
        }
        
        /// <summary>
        /// Inserts a registration record (with a null serial number) into the underlying data provider.
        /// </summary>
        /// <param name="activationCode">Activation code to register.</param>
        /// <param name="productId">Valid product id.</param>
        /// <returns>The id of the record that was inserted.</returns>
        public int InsertRegistrationRecord(string activationCode, int productId)
        {
            // The serial number column is left out, so the row gets the column's default. The IS
            // NULL guard in UpdateSerialNumber only lets a serial be assigned later if that
            // default is NULL.
            string strCommand = string.Format("INSERT INTO {0} ({1}, {2}) VALUES (@activationCode, {3})"
                , TABLE_ACTIVATIONCODES
                , COL_ACTIVATIONCODES_ACTIVATIONCODE
                , COL_ACTIVATIONCODES_PRODUCTID
                , productId);
            
            return InsertRegistrationRecordCommon(strCommand
                , CreateStringParameter("@activationCode", activationCode));
        }
        
        private int InsertRegistrationRecordCommon(string strCommand, params SqlParameter[] parameters)
        { 
            // scope_identity() returns the identity created by the INSERT in this same batch and
            // scope. The INSERT produces no result set, so ExecuteScalar reads this SELECT's
            // value.
            strCommand = string.Format("{0}; SELECT CAST(scope_identity() AS int);", strCommand); 

            using (SqlConnection sqlConn = new SqlConnection(m_connectionString))
            {
                using (SqlCommand sqlCommand = new SqlCommand(strCommand))
                {
                    sqlCommand.Parameters.AddRange(parameters);
                    sqlConn.Open();
                    sqlCommand.Connection = sqlConn;

                    // Returns the identity of the new ActivationCodes row.
                    return System.Convert.ToInt32(sqlCommand.ExecuteScalar());
                }
            }
        }

        /// <summary>
        /// Updates an existing registration record.
        /// </summary>
        /// <param name="record">A registration record.</param>
        /// <param name="resettingSerialNumber">True to reset the serial number, false to set it to a value.</param>
        /// <returns>True if the record was found and updated, false otherwise.</returns>
        public virtual bool UpdateSerialNumber(RegistrationRecord record, bool resettingSerialNumber)
        {
            string serialNumber = null;
            string strResetWhereClause = string.Empty;
            // Without a reset, the value is written only where the stored serial is still NULL, so
            // an assigned serial is never overwritten and the call returns false instead. With a
            // reset, serialNumber stays null and the row's serial is set back to NULL.
            if (!resettingSerialNumber)
            {
                serialNumber = record.SerialNumber ?? string.Empty;
                // Only update the serial number in the database if the serial number 
                //  in the activation code is NULL 
                strResetWhereClause = string.Format(" AND {0} IS NULL", COL_ACTIVATIONCODES_SERIALNUMBER);
            }

            return UpdateSerialNumberCommon(serialNumber, record, strResetWhereClause);
        }

        /// <summary>
        /// Updates an existing registration record.
        /// </summary>
        /// <param name="record">A registration record.</param>
        /// <returns>True if the record was found and updated, false otherwise.</returns>
        public virtual bool UpdateSerialNumberToValue(RegistrationRecord record)
        {
            // There is no IS NULL guard here, so any existing serial is overwritten. A null serial
            // on the record is stored as an empty string.
            string serialNumber = record.SerialNumber ?? string.Empty;
            return UpdateSerialNumberCommon(serialNumber, record, "");
        }

        private bool UpdateSerialNumberCommon(string serialNumber, RegistrationRecord record, string strResetWhereClause)
        { 
            // Both the record id and the product id must match. The optional clause begins with
            // its own leading space.
            string strCommand = string.Format("UPDATE {0} SET {1} = @serialNumber WHERE {2} = {3} AND {4} = {5}{6}"
                , TABLE_ACTIVATIONCODES
                , COL_ACTIVATIONCODES_SERIALNUMBER
                , COL_ACTIVATIONCODES_ID
                , record.Id
                , COL_ACTIVATIONCODES_PRODUCTID
                , record.ProductId
                , strResetWhereClause);

            bool bRecordFoundAndUpdated = false;

            using (SqlConnection sqlConn = new SqlConnection(m_connectionString))
            {
                using (SqlCommand sqlCommand = new SqlCommand(strCommand))
                {
                    // Unlike CreateStringParameter, a null serial number here is sent as SQL NULL.
                    // The reset path of UpdateSerialNumber relies on this to clear the column.
                    sqlCommand.Parameters.Add("@serialNumber", SqlDbType.NVarChar).Value = (object)serialNumber ?? DBNull.Value;
                    sqlConn.Open();
                    sqlCommand.Connection = sqlConn;
                
                    // Issue command and get number of rows updated back
                    int rowsAffected = sqlCommand.ExecuteNonQuery();
                    bRecordFoundAndUpdated = rowsAffected > 0;
                }
            }

            return bRecordFoundAndUpdated;
        }

        /// <summary>
        /// Retrieves an array of all product records in the underlying data source.
        /// </summary>
        /// <returns>An array of product records found.</returns>
        public ProductRecord[] GetAllProductRecords()
        {
            // SELECT * is needed for the same reason as in GetProductRecord: the record builder
            // reads each Products column by name.
            string strCommand = string.Format("SELECT * FROM {0}", TABLE_PRODUCTS);

            ArrayList prList = new ArrayList();

            using (SqlConnection sqlConn = new SqlConnection(m_connectionString))
            {
                using (SqlCommand sqlCommand = new SqlCommand(strCommand))
                {
                    sqlConn.Open();
                    sqlCommand.Connection = sqlConn;
                    using (SqlDataReader sqlReader = sqlCommand.ExecuteReader())
                    {
                        while(sqlReader.Read())
                        {
                            prList.Add(CreateProductRecordFromReader(sqlReader));
                        }
                    }
                }
            }

            // Return the product as an array
            return (ProductRecord[])prList.ToArray(typeof(ProductRecord));
        }
        
        /// <summary>
        /// Retrieves an array of serial number records in the underlying data source.
        /// </summary>
        /// <param name="snId">Ensures one return value if not -1.</param>
        /// <returns>An array of serial number records found.</returns>
        public SerialNumberRecord[] GetAllSerialNumberRecords(int snId)
        {
            string strCommand = string.Format("SELECT * FROM {0}", TABLE_MULTI_SERIAL_NUMBERS);
            // Any negative snId, not only -1, returns every serial number row. A non-negative id
            // returns at most the row with that id.
            if (snId >= 0)
            {
                strCommand = string.Format("SELECT * FROM {0} WHERE {1} = {2}",
                    TABLE_MULTI_SERIAL_NUMBERS,
                    COL_MULTI_SERIAL_NUMBERS_ID,
                    snId);
            }

            ArrayList snrList = new ArrayList();

            using (SqlConnection sqlConn = new SqlConnection(m_connectionString))
            {
                using (SqlCommand sqlCommand = new SqlCommand(strCommand))
                {
                    sqlConn.Open();
                    sqlCommand.Connection = sqlConn;
                    using (SqlDataReader sqlReader = sqlCommand.ExecuteReader())
                    {
                        while(sqlReader.Read())
                        {
                            snrList.Add(CreateSerialNumberRecordFromReader(sqlReader));
                        }
                    }
                }
            }

            // Return the serial numbers as an array
            return (SerialNumberRecord[])snrList.ToArray(typeof(SerialNumberRecord));
        }

        /// <summary>
        /// Remove all activation code records in the database
        /// </summary>
        internal void RemoveAllActivationCodeRecords()
        {
            // Deletes every row in the table without a filter.
            string strCommand = string.Format("DELETE FROM {0}"
                , TABLE_ACTIVATIONCODES);

            using (SqlConnection sqlConn = new SqlConnection(m_connectionString))
            {
                using (SqlCommand sqlCommand = new SqlCommand(strCommand))
                {
                    sqlConn.Open();
                    sqlCommand.Connection = sqlConn;
                    
                    sqlCommand.ExecuteNonQuery();
                }
            }
        }
        
        /// <summary>
        /// Inserts a product record into the underlying data source.
        /// </summary>
        /// <param name="productRecord">Product to add.</param>
        /// <returns>The new product id or a negative integer.</returns>
        internal int InsertProductRecord(ProductRecord productRecord)
        {
            // The limit is written as the literal NULL when it is -1 or lower. The boolean flags
            // are formatted as 1 or 0, and the multi-activation flag is quoted, relying on SQL
            // Server to convert the string to bit. The trailing SELECT returns the new identity.
            string strCommand = string.Format("INSERT INTO {0} ({1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}) VALUES (@name, {10}, {11}, @pcActivationFilename, @pcActivationFilePath, {12}, @macActivationFilename, @macActivationFilePath, '{13}'); SELECT CAST(scope_identity() AS int)"
                , TABLE_PRODUCTS
                , COL_PRODUCTS_NAME
                , COL_PRODUCTS_NUMBER_OF_ACTIVATIONS_PER_SERIALNUMBER
                , COL_PRODUCTS_HAS_PC_VERSION
                , COL_PRODUCTS_PC_ACTIVATION_FILENAME
                , COL_PRODUCTS_PC_ACTIVATION_FILE_PATH
                , COL_PRODUCTS_HAS_MAC_VERSION
                , COL_PRODUCTS_MAC_ACTIVATION_FILENAME
                , COL_PRODUCTS_MAC_ACTIVATION_FILE_PATH
                , COL_PRODUCTS_IS_MULTI_ACTIVATION
                , productRecord.NumberOfActivationsPerSerialNumber > -1 ? productRecord.NumberOfActivationsPerSerialNumber.ToString() : NULL
                , productRecord.HasPCVersion ? 1 : 0
                , productRecord.HasMacVersion ? 1 : 0
                , productRecord.IsMultiActivations ? 1 : 0);

            using (SqlConnection sqlConn = new SqlConnection(m_connectionString))
            {
                using (SqlCommand sqlCommand = new SqlCommand(strCommand))
                {
                    sqlCommand.Parameters.Add(CreateStringParameter("@name", productRecord.Name));
                    sqlCommand.Parameters.Add(CreateOptionalStringParameter("@pcActivationFilename", productRecord.PCActivationFilename));
                    sqlCommand.Parameters.Add(CreateOptionalStringParameter("@pcActivationFilePath", productRecord.PCActivationFilePath));
                    sqlCommand.Parameters.Add(CreateOptionalStringParameter("@macActivationFilename", productRecord.MacActivationFilename));
                    sqlCommand.Parameters.Add(CreateOptionalStringParameter("@macActivationFilePath", productRecord.MacActivationFilePath));
                    sqlConn.Open();
                    sqlCommand.Connection = sqlConn;

                    return System.Convert.ToInt32(sqlCommand.ExecuteScalar());
                }
            }
        }
        
        /// <summary>
        /// Removes a product record.
        /// </summary>
        internal void RemoveProductRecord(int productId)
        {
            string strCommand = string.Format("DELETE FROM {0} WHERE {1} = {2}"
                , TABLE_PRODUCTS
                , COL_PRODUCTS_ID
                , productId);

            using (SqlConnection sqlConn = new SqlConnection(m_connectionString))
            {
                using (SqlCommand sqlCommand = new SqlCommand(strCommand))
                {
                    sqlConn.Open();
                    sqlCommand.Connection = sqlConn;
                    
                    sqlCommand.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Retrieves the multi activation codes record associated with the specified activation code and
        /// serial number id if found.  Returns a null reference otherwise.
        /// </summary>
        /// <param name="activationCode">An activation code.</param>
        /// <param name="serialId">A valid serial number id.</param>
        /// <returns>The MultiActivationCodesRecord containing the result of the search, or a null reference if not found.</returns>
        public virtual MultiActivationCodesRecord GetMultiActivationCodesRecord(string activationCode, int serialId)
        {
            string strCommand = string.Format("SELECT {0}, {1}, {2} FROM {3} WHERE {4} = @activationCode AND {5} = {6}"
                , COL_MULTI_ACTIVATION_CODES_ID
                , COL_MULTI_ACTIVATION_CODES_SN_ID
                , COL_MULTI_ACTIVATION_CODES_ACTIVATION_CODE
                , TABLE_MULTI_ACTIVATION_CODES
                , COL_MULTI_ACTIVATION_CODES_ACTIVATION_CODE
                , COL_MULTI_ACTIVATION_CODES_SN_ID
                , serialId);

            using (SqlConnection sqlConn = new SqlConnection(m_connectionString))
            {
                using (SqlCommand sqlCommand = new SqlCommand(strCommand))
                {
                    sqlCommand.Parameters.Add(CreateStringParameter("@activationCode", activationCode));
                    sqlConn.Open();
                    sqlCommand.Connection = sqlConn;
                    using (SqlDataReader sqlReader = sqlCommand.ExecuteReader())
                    {
                        if (sqlReader.Read())
                        {
                            MultiActivationCodesRecord macRecord = new MultiActivationCodesRecord(sqlReader.GetInt32(sqlReader.GetOrdinal(COL_MULTI_ACTIVATION_CODES_ID)),
                                sqlReader.GetInt32(sqlReader.GetOrdinal(COL_MULTI_ACTIVATION_CODES_SN_ID)),
                                sqlReader.GetString(sqlReader.GetOrdinal(COL_MULTI_ACTIVATION_CODES_ACTIVATION_CODE)));

                            return macRecord;
                        }
                    }
                }
            }

            // Failure
            return null;
        }

        /// <summary>
        /// Add a multi activation codes record.
        /// </summary>
        /// <param name="activationCode">Activation code to add.</param>
        /// <param name="serialId">A valid serial number id.</param>
        /// <returns>True if the record was added, false otherwise.</returns>
        public virtual bool AddMultiActivationCodesRecord(string activationCode, int serialId)
        {
            try
            {
                // Building the command does not touch the database. The INSERT only runs after the
                // capacity check below.
                string strCommand = string.Format("INSERT INTO {0} ({1}, {2}) VALUES ( {3}, @activationCode ); SELECT CAST(scope_identity() AS int)"
                    , TABLE_MULTI_ACTIVATION_CODES
                    , COL_MULTI_ACTIVATION_CODES_SN_ID
                    , COL_MULTI_ACTIVATION_CODES_ACTIVATION_CODE
                    , serialId);

                using (SqlConnection sqlConn = new SqlConnection(m_connectionString))
                {
                    using (SqlCommand sqlCommand = new SqlCommand(strCommand))
                    {
                        sqlCommand.Parameters.Add(CreateStringParameter("@activationCode", activationCode));
                        sqlConn.Open();
                        sqlCommand.Connection = sqlConn;

                        // The capacity lookup and count each open their own connection. They run
                        // before the insert, so a serial that is full or not found adds no row.
                        SerialNumberRecord[] snRecords = GetAllSerialNumberRecords(serialId);
                        // Inserts only while capacity remains, i.e. snMaxActivations minus the
                        // current code count is above zero. For example, with a maximum of 3 and 2
                        // codes the difference is 1 and the row is added; with 3 codes it is 0 and
                        // the method returns false. Since getActivationCount returns 0 on any
                        // error, the check then compares against the maximum alone.
                        if (snRecords != null && snRecords.Length > 0 && (snRecords[0].maxActivations - getActivationCount(serialId) > 0))
                        {
                            return (System.Convert.ToInt32(sqlCommand.ExecuteScalar()) > 0);
                        }

                        return false;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
