/*
 * Integration tests for RegistrationDataSource that run against the database named by the
 * REGISTRATION_CONNECTION_STRING environment variable. Each test starts and ends with the
 * activation-code records cleared and registers under the first existing product's id, so the
 * database must already hold at least one product. Tests that create their own products delete
 * them in a finally block, so a failed assertion does not leave them behind. Together the tests
 * pin down lookup by code and product, per-product activation counts, duplicate rejection, and the
 * results of serial updates and removals.
 */
using System;
using NUnit.Framework;

namespace RegistrationService
{
	[TestFixture]
	public class TestRegistrationDataSource
	{
		private RegistrationDataSource m_registrationDataSource;
		private int m_validProductId;

		[SetUp]
		public void SetUp()
		{
			string connectionString = Environment.GetEnvironmentVariable("REGISTRATION_CONNECTION_STRING");
			m_registrationDataSource = new RegistrationDataSource(connectionString);
			// The assertion inside GetValidProductID fails SetUp when the product table is empty.
			m_validProductId = GetValidProductID();
			// Clearing at the start as well as in TearDown keeps leftovers from an interrupted run
			// from breaking the duplicate and count assertions.
			m_registrationDataSource.RemoveAllActivationCodeRecords();
		}

		private int GetValidProductID()
		{
			// Assume that there is at least one ProductRecord.
			ProductRecord[] productRecords = m_registrationDataSource.GetAllProductRecords();
			Assert.IsTrue(productRecords.Length > 0);
			// Any product will do, since the tests only need an id that the data source accepts
			// for registrations.
			return productRecords[0].Id;
		}

		[TearDown]
		public void TearDown()
		{
			m_registrationDataSource.RemoveAllActivationCodeRecords();
		}

		[Test]
		public void test_GetRegistrationRecord_AndCheck()
		{
			RegistrationRecord record = InsertNewRecordAndCheck("activationCode");
			// A second fetch must equal the record checked at insert time, so repeated lookups of
			// the same code and product match.
			Assert.AreEqual(record, m_registrationDataSource.GetRegistrationRecord("activationCode", m_validProductId));
		}

		private RegistrationRecord InsertNewRecordAndCheck(string activationCode)
		{
			return InsertNewRecordAndCheck(activationCode, m_validProductId);
		}

		private RegistrationRecord InsertNewRecordAndCheck(string activationCode, int productId)
		{
			// This two-argument overload creates a registration with no serial number, which the
			// null assertion below confirms.
			m_registrationDataSource.InsertRegistrationRecord(activationCode, productId);
			RegistrationRecord record = m_registrationDataSource.GetRegistrationRecord(activationCode, productId);
			Assert.AreEqual(activationCode, record.ActivationCode);
			Assert.IsNull(record.SerialNumber);
			Assert.AreEqual(productId, record.ProductId);
			return record;
		}

		[Test]
		public void test_GetRegistrationRecord_WrongProductId()
		{
			string activationCode = "activationCode";
			m_registrationDataSource.InsertRegistrationRecord(activationCode, m_validProductId);
			// The same code under another product id must not be found, because lookups match on
			// both the code and the product.
			RegistrationRecord record = m_registrationDataSource.GetRegistrationRecord(activationCode, 12345678);
			Assert.IsNull(record);
		}

		[Test]
		public void test_GetProductRecord()
		{
			// Fetch all the product records.
			ProductRecord [] allProductRecords = m_registrationDataSource.GetAllProductRecords();

			// Access one via the name.
			string productName = allProductRecords[0].Name;
			// A lookup by name must lead back to the same product id.
			ProductRecord productRecord = m_registrationDataSource.GetProductRecord(productName);
			Assert.IsNotNull(productRecord);
			Assert.AreEqual(allProductRecords[0].Id, productRecord.Id);
		}

		private ProductRecord CreateProductRecord(string name, int numberOfActivationsPerSerialNumber)
		{
			// The tests use the id returned by InsertProductRecord, not the 0 passed here.
			return new ProductRecord(0, name, numberOfActivationsPerSerialNumber, false, String.Empty, String.Empty, false, String.Empty, String.Empty, false);
		}

		[Test]
		public void test_GetCurrentNumberOfActivationsForSerialNumber_None()
		{
			ProductRecord productRecord = CreateProductRecord("my-product-1.0", 3);
			int productId = m_registrationDataSource.InsertProductRecord(productRecord);

			try
			{
				string serialNumber = "serialNumber";
				// A new product has no registrations, so the count is 0 and the code list is empty
				// rather than null.
				Assert.AreEqual(0, m_registrationDataSource.GetCurrentNumberOfActivationsForSerialNumber(productId, serialNumber));
				Assert.AreEqual(0, m_registrationDataSource.GetActivationCodesForSerialNumber(productId, serialNumber).Length);		
			}
			finally
			{
				m_registrationDataSource.RemoveProductRecord(productId);
			}
		}

		[Test]
		public void test_GetCurrentNumberOfActivationsForSerialNumber_Two()
		{
			ProductRecord productRecord = CreateProductRecord("my-product-1.0", 3);
			int productId = m_registrationDataSource.InsertProductRecord(productRecord);

			try
			{
				string serialNumber = "serialNumber";

				m_registrationDataSource.InsertRegistrationRecord("123", serialNumber, productId);
				m_registrationDataSource.InsertRegistrationRecord("456", serialNumber, productId);

				// Two inserts under one serial count as two activations for that product.
				Assert.AreEqual(2, m_registrationDataSource.GetCurrentNumberOfActivationsForSerialNumber(productId, serialNumber));

				string [] activationCodes = m_registrationDataSource.GetActivationCodesForSerialNumber(productId, serialNumber);
				// The codes are expected back in the order 123, then 456.
				Assert.AreEqual("123", activationCodes[0]);
				Assert.AreEqual("456", activationCodes[1]);				
			}
			finally
			{
				m_registrationDataSource.RemoveProductRecord(productId);
			}
		}

		[Test]
		public void test_GetCurrentNumberOfActivationsForSerialNumber_OneInTwoDiffProducts()
		{
			ProductRecord productRecord1 = CreateProductRecord("product1", 3);
			ProductRecord productRecord2 = CreateProductRecord("product2", 3);

			// -1 marks a product that was never inserted, so finally removes only the products
			// that exist.
			int productId1 = -1;
			int productId2 = -1;
			try
			{
				productId1 = m_registrationDataSource.InsertProductRecord(productRecord1);
				productId2 = m_registrationDataSource.InsertProductRecord(productRecord2);

				string serialNumber = "serialNumber";

				m_registrationDataSource.InsertRegistrationRecord("123", serialNumber, productId1);
				// The same code and serial under a second product must not raise the first
				// product's count above 1.
				m_registrationDataSource.InsertRegistrationRecord("123", serialNumber, productId2);

				Assert.AreEqual(1, m_registrationDataSource.GetCurrentNumberOfActivationsForSerialNumber(productId1, serialNumber));

				string [] activationCodes = m_registrationDataSource.GetActivationCodesForSerialNumber(productId1, serialNumber);
				Assert.AreEqual("123", activationCodes[0]);
			}
			finally
			{
				if (productId1 != -1)
				{
					m_registrationDataSource.RemoveProductRecord(productId1);
				}
				if (productId2 != -1)
				{
					m_registrationDataSource.RemoveProductRecord(productId2);
				}
			}
		}

		[Test]
		public void test_InsertRegistrationRecord_Duplicate()
		{
			string activationCode = "activationCode";
			// A successful insert returns a positive value.
			Assert.IsTrue(0 < m_registrationDataSource.InsertRegistrationRecord(activationCode, m_validProductId));

			try
			{
				// Inserting the same code for the same product a second time is expected to throw.
				m_registrationDataSource.InsertRegistrationRecord(activationCode, m_validProductId);
				Assert.Fail("should have thrown");
			}
			catch
			{
				// expected.
			}
		}

		[Test]
		public void test_GetProductRecord_DoesNotExist()
		{
			Assert.IsNull(m_registrationDataSource.GetProductRecord("abc123"));
		}

		[Test]
		public void test_InsertRecord_Update_UpdateToNull_AndCheck()
		{
			string activationCode = "activationCode";
			string serialNumber = "serialNumber";

			RegistrationRecord record = InsertNewRecordAndCheck(activationCode);

			// set serial number.
			record.SerialNumber = serialNumber;
			// With false as the second argument, the record's serial is written to the stored row.
			Assert.IsTrue(m_registrationDataSource.UpdateSerialNumber(record, false));
			record = m_registrationDataSource.GetRegistrationRecord(activationCode, m_validProductId);
			Assert.AreEqual(activationCode, record.ActivationCode);
			Assert.AreEqual(serialNumber, record.SerialNumber);

			// update serial number back to null.
			Assert.IsTrue(m_registrationDataSource.UpdateSerialNumber(record, true));
			// After the update with true, the stored serial reads back as null even though the
			// record object still held a value.
			record = m_registrationDataSource.GetRegistrationRecord(activationCode, m_validProductId);
			Assert.AreEqual(activationCode, record.ActivationCode);
			Assert.IsNull(record.SerialNumber);
		}

		[Test]
		public void test_UpdateRecordThatDoesNotExist_AndCheck()
		{
			string activationCode = "activationCode";

			// Id 999 was never inserted, so the update finds no row, reports false and creates
			// nothing.
			RegistrationRecord record = new RegistrationRecord(999, activationCode, "serialNumber", m_validProductId);
			Assert.IsFalse(m_registrationDataSource.UpdateSerialNumber(record, false));
			Assert.IsNull(m_registrationDataSource.GetRegistrationRecord(activationCode, m_validProductId));
		}

		[Test]
		public void test_UpdateRecordTwice()
		{
			string activationCode = "activationCode";
			string serialNumber = "serialNumber";

			RegistrationRecord record = InsertNewRecordAndCheck(activationCode);
			
			// set serial number.
			record.SerialNumber = serialNumber;
			// The first write to the fresh row succeeds, and the repeat below is expected to
			// return false.
			Assert.IsTrue(m_registrationDataSource.UpdateSerialNumber(record, false));

			// attempt to update when key is already used.
			Assert.IsFalse(m_registrationDataSource.UpdateSerialNumber(record, false));
		}

		[Test]
		public void test_UpdateSerialNumberToValue_SpaceInSerialNumber()
		{
			string activationCode = "activationCode";

			RegistrationRecord record = InsertNewRecordAndCheck(activationCode);
			string serialNumber = "Test Serial Number With Space";
			record.SerialNumber = serialNumber;
			// A serial containing spaces must be accepted by UpdateSerialNumberToValue.
			Assert.IsTrue(m_registrationDataSource.UpdateSerialNumberToValue(record));
		}

		[Test]
		public void test_RemoveRegistrationRecord()
		{
			string activationCode = "activationCode";

			m_registrationDataSource.InsertRegistrationRecord(activationCode, "serialNumber", m_validProductId);
			// Removal by code and product works even though the row was inserted with a serial;
			// the second call finds nothing and returns false.
			Assert.IsTrue(m_registrationDataSource.RemoveRegistrationRecord(activationCode, m_validProductId));
			Assert.IsFalse(m_registrationDataSource.RemoveRegistrationRecord(activationCode, m_validProductId));
		}		
	}
}
