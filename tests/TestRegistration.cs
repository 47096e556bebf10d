/*
 * Drives RegistrationComponent.Register and RegistrationDataSource against the database named by
 * REGISTRATION_CONNECTION_STRING. Each test inserts its own product under a distinct name, then
 * asserts on results or reads rows back. It removes that product in a finally block. SetUp builds
 * a new data source and component before every test, and both use the same data source, so a test
 * can read what Register wrote.
 */
using System;
using NUnit.Framework;

namespace RegistrationService
{
	[TestFixture]
	public class TestRegistration
	{
		private RegistrationDataSource m_registrationDataSource;
		private RegistrationComponent m_registrationComponent;

		[SetUp]
		public void SetUp()
		{
			m_registrationDataSource = new RegistrationDataSource(Environment.GetEnvironmentVariable("REGISTRATION_CONNECTION_STRING"));
			m_registrationComponent = new RegistrationComponent(m_registrationDataSource, new ComputerBasedActivationRules());
		}

		private int InsertProduct(string name, int numberOfActivationsPerSerialNumber, bool isMultiActivations)
		{
			// Passes id 0; the tests use the id that InsertProductRecord returns. The second
			// argument is the per-serial activation limit, and the last marks the product as
			// multi-activation.
			return m_registrationDataSource.InsertProductRecord(new ProductRecord(0, name, numberOfActivationsPerSerialNumber, false, String.Empty, String.Empty, false, String.Empty, String.Empty, isMultiActivations));
		}

		[Test]
		public void test_Register_SingleActivation()
		{
			// With a limit of -1 and no multi-activation, the code must already exist, so it is
			// inserted before Register is called.
			int productId = InsertProduct("single-product", -1, false);
			try
			{
				m_registrationDataSource.InsertRegistrationRecord("single-code", productId);

				Assert.AreEqual(ERegistrationResult.SUCCESS, m_registrationComponent.Register("single-code", "single-serial-1", "single-product"));
				Assert.AreEqual(ERegistrationResult.SUCCESS, m_registrationComponent.Register("single-code", "single-serial-1", "single-product"));
				// After the code is bound to serial-1, repeating serial-1 succeeds but another
				// serial fails, and the stored record keeps the first serial.
				Assert.AreEqual(ERegistrationResult.FAILURE_INVALID_SERIAL_NUMBER, m_registrationComponent.Register("single-code", "single-serial-2", "single-product"));
				Assert.AreEqual("single-serial-1", m_registrationDataSource.GetRegistrationRecord("single-code", productId).SerialNumber);
			}
			finally
			{
				// Runs even when an assert fails, so the product is not left in the shared
				// database.
				m_registrationDataSource.RemoveProductRecord(productId);
			}
		}

		[Test]
		public void test_Register_ComputerGenerated()
		{
			// With a limit of 2, two codes on serial-1 succeed and the third fails. None of these
			// codes were inserted beforehand.
			int productId = InsertProduct("generated-product", 2, false);
			try
			{
				Assert.AreEqual(ERegistrationResult.SUCCESS, m_registrationComponent.Register("generated-code-1", "generated-serial-1", "generated-product"));
				Assert.AreEqual(ERegistrationResult.SUCCESS, m_registrationComponent.Register("generated-code-2", "generated-serial-1", "generated-product"));
				Assert.AreEqual(ERegistrationResult.FAILURE_INVALID_SERIAL_NUMBER, m_registrationComponent.Register("generated-code-3", "generated-serial-1", "generated-product"));

				// A known code given with another serial number moves to it.
				Assert.AreEqual(ERegistrationResult.SUCCESS, m_registrationComponent.Register("generated-code-1", "generated-serial-2", "generated-product"));
				Assert.AreEqual("generated-serial-2", m_registrationDataSource.GetRegistrationRecord("generated-code-1", productId).SerialNumber);
				// After code-1 moves to serial-2, serial-1 holds only code-2.
				Assert.AreEqual(new string[] { "generated-code-2" }, m_registrationDataSource.GetActivationCodesForSerialNumber(productId, "generated-serial-1"));
			}
			finally
			{
				m_registrationDataSource.RemoveProductRecord(productId);
			}
		}

		[Test]
		public void test_Register_MultiActivation()
		{
			int productId = InsertProduct("multi-product", -1, true);
			try
			{
				Assert.IsTrue(m_registrationDataSource.AddSerialNumberRecord("multi-serial", productId));
				int snId = m_registrationDataSource.GetMultiActivatedSerialNumberId("multi-serial");
				// Raises this serial's limit to two machines. Register then gets the serial as its
				// code argument and a machine name as its serial argument.
				Assert.IsTrue(m_registrationDataSource.UpdateSerialNumberInfo(new SerialNumberRecord(snId, productId, "multi-serial", 2, "Customer")));

				Assert.AreEqual(ERegistrationResult.SUCCESS, m_registrationComponent.Register("multi-serial", "multi-machine-1", "multi-product"));
				Assert.AreEqual(ERegistrationResult.SUCCESS, m_registrationComponent.Register("multi-serial", "multi-machine-2", "multi-product"));
				// Re-registering machine-1 succeeds without using a third slot, so machine-3 fails
				// with no remaining activations. An unknown serial fails with a different result.
				Assert.AreEqual(ERegistrationResult.SUCCESS, m_registrationComponent.Register("multi-serial", "multi-machine-1", "multi-product"));
				Assert.AreEqual(ERegistrationResult.FAILURE_NO_REMAINING_ACTIVATIONS, m_registrationComponent.Register("multi-serial", "multi-machine-3", "multi-product"));
				Assert.AreEqual(ERegistrationResult.FAILURE_INVALID_SERIAL_NUMBER, m_registrationComponent.Register("multi-unknown-serial", "multi-machine-1", "multi-product"));
			}
			finally
			{
				m_registrationDataSource.RemoveProductRecord(productId);
			}
		}

		[Test]
		public void test_UpdateNumberOfActivationsPerSerialnumber()
		{
			int productId = InsertProduct("activations-product", -1, false);
			try
			{
				Assert.IsTrue(m_registrationDataSource.UpdateNumberOfActivationsPerSerialnumber(productId, 3));
				Assert.AreEqual(3, m_registrationDataSource.GetProductRecord("activations-product").NumberOfActivationsPerSerialNumber);
				// An id with no product row gives false.
				Assert.IsFalse(m_registrationDataSource.UpdateNumberOfActivationsPerSerialnumber(12345678, 3));
			}
			finally
			{
				m_registrationDataSource.RemoveProductRecord(productId);
			}
		}

		[Test]
		public void test_SerialNumberRecords()
		{
			int productId = InsertProduct("serial-product", -1, true);
			try
			{
				Assert.IsTrue(m_registrationDataSource.AddSerialNumberRecord("serial-1", productId));
				Assert.IsTrue(m_registrationDataSource.AddSerialNumberRecord("serial-2", productId));

				// All of them, or the one with an id.
				SerialNumberRecord[] allRecords = m_registrationDataSource.GetAllSerialNumberRecords(-1);
				// Array.Exists is used because the table may hold rows from other products.
				Assert.IsTrue(Array.Exists(allRecords, record => record.serialNumber == "serial-1"));
				Assert.IsTrue(Array.Exists(allRecords, record => record.serialNumber == "serial-2"));
				int snId = m_registrationDataSource.GetMultiActivatedSerialNumberId("serial-2");
				SerialNumberRecord[] records = m_registrationDataSource.GetAllSerialNumberRecords(snId);
				Assert.AreEqual(1, records.Length);
				Assert.AreEqual("serial-2", records[0].serialNumber);
				Assert.AreEqual(productId, records[0].prId);
				// A freshly added serial starts with a limit of 1 and an empty customer name.
				Assert.AreEqual(1, records[0].maxActivations);
				Assert.AreEqual(String.Empty, records[0].customerName);

				// The fetched record is changed in place and written back whole.
				records[0].maxActivations = 4;
				records[0].customerName = "Customer";
				Assert.IsTrue(m_registrationDataSource.UpdateSerialNumberInfo(records[0]));
				SerialNumberRecord updatedRecord = m_registrationDataSource.GetAllSerialNumberRecords(snId)[0];
				Assert.AreEqual(4, updatedRecord.maxActivations);
				Assert.AreEqual("Customer", updatedRecord.customerName);
				// An id with no serial-number row gives false.
				Assert.IsFalse(m_registrationDataSource.UpdateSerialNumberInfo(new SerialNumberRecord(12345678, productId, "serial-3", 4, "Customer")));

				// The activation count for a serial id goes from 0 to 1 after one machine code is
				// added for it.
				Assert.AreEqual(0, m_registrationDataSource.getActivationCount(snId));
				Assert.IsTrue(m_registrationDataSource.AddMultiActivationCodesRecord("serial-machine", snId));
				Assert.AreEqual(1, m_registrationDataSource.getActivationCount(snId));
			}
			finally
			{
				m_registrationDataSource.RemoveProductRecord(productId);
			}
		}
	}
}
