/*
 * Unit tests for RegistrationComponent.Register that replace the data source with an NMock dynamic
 * mock while keeping the real activation rules. Each test scripts the data-source calls it expects
 * and their return values, calls Register once and asserts the result code; TearDown then verifies
 * that every scripted call was made. The ComputerBased tests follow the path where a missing or
 * mismatched registration is checked against the per-serial activation limit. The Register tests,
 * built with -1 as the limit, expect the path where an unknown code fails outright and an empty
 * serial is filled in.
 */
using NUnit.Framework;
using NMock;

namespace RegistrationService
{
	[TestFixture]
	public class TestRegistrationComponent
	{
		/// <summary>
		/// Recreated in SetUp for every test, so scripted expectations never carry over from one
		/// test to the next.
		/// </summary>
		private DynamicMock m_mockIRegistrationDataSource;
		private RegistrationComponent m_registrationComponent;

		[SetUp]
		public void SetUp()
		{
			m_mockIRegistrationDataSource = new DynamicMock(typeof(IRegistrationDataSource));
			// The mock instance is cast to the interface, while the activation rules are real, so
			// the limit checks below exercise ComputerBasedActivationRules itself.
			m_registrationComponent = new RegistrationComponent((IRegistrationDataSource) m_mockIRegistrationDataSource.MockInstance, new ComputerBasedActivationRules());
		}

		[TearDown]
		public void TearDown()
		{
			// Fails the test if any scripted call was never made, which catches paths in Register
			// that return earlier than the test intends.
			m_mockIRegistrationDataSource.Verify();
		}

		[Test]
		public void test_ComputerBased_InvalidProductName()
		{
			string activationCode = "activationCode";
			string serialNumber = "serialNumber";
			string productName = "productName";

			// A null product lookup makes Register return before any other data-source call, so
			// this is the only expectation.
			m_mockIRegistrationDataSource.ExpectAndReturn("GetProductRecord", null, productName);
			Assert.AreEqual(ERegistrationResult.FAILURE_INVALID_PRODUCT_NAME, m_registrationComponent.Register(activationCode, serialNumber, productName));
		}

		private static ProductRecord CreateTestProductRecord(int productId, string productName, int numberOfActivationsPerSerialNumber)
		{
			// Only id, name and activation limit vary here; the expected results in every test
			// follow Register's single-activation branch, never the multi-activation one.
			return new ProductRecord(productId, productName, numberOfActivationsPerSerialNumber, true, "PC File", "Put PC File Here", true, "Mac File", "Put Mac File Here", false);
		}

		[Test]
		public void test_ComputerBased_NoRecord_ActivationsAvailable()
		{
			string activationCode = "activationCode";
			string serialNumber = "serialNumber";
			string productName = "productName";
			int productId = 1;

			m_mockIRegistrationDataSource.ExpectAndReturn("GetProductRecord", CreateTestProductRecord(productId, "productName", 3), productName);
			m_mockIRegistrationDataSource.ExpectAndReturn("GetRegistrationRecord", null, activationCode, productId);
			// The test expects the rules to accept 2 existing activations against a limit of 3, so
			// Register goes on to insert the new row.
			m_mockIRegistrationDataSource.ExpectAndReturn("GetCurrentNumberOfActivationsForSerialNumber", 2, productId, serialNumber);
			// Register ignores this return value and reports SUCCESS once the insert call is made.
			m_mockIRegistrationDataSource.ExpectAndReturn("InsertRegistrationRecord", 0, activationCode, serialNumber, productId);			
			Assert.AreEqual(ERegistrationResult.SUCCESS, m_registrationComponent.Register(activationCode, serialNumber, productName));
		}

		[Test]
		public void test_ComputerBased_NoRecord_NoActivationsAvailable()
		{
			string activationCode = "activationCode";
			string serialNumber = "serialNumber";
			string productName = "productName";
			int productId = 1;

			m_mockIRegistrationDataSource.ExpectAndReturn("GetProductRecord", CreateTestProductRecord(productId, "productName", 3), productName);
			m_mockIRegistrationDataSource.ExpectAndReturn("GetRegistrationRecord", null, activationCode, productId);
			// At 3 of 3 the rules refuse, so no insert is scripted and Register reports an invalid
			// serial number.
			m_mockIRegistrationDataSource.ExpectAndReturn("GetCurrentNumberOfActivationsForSerialNumber", 3, productId, serialNumber);
			Assert.AreEqual(ERegistrationResult.FAILURE_INVALID_SERIAL_NUMBER, m_registrationComponent.Register(activationCode, serialNumber, productName));
		}

		[Test]
		public void test_ComputerBased_Record_NoSerialNumber()
		{
			string activationCode = "activationCode";
			string serialNumber = "serialNumber";
			string productName = "productName";
			int productId = 1;

			m_mockIRegistrationDataSource.ExpectAndReturn("GetProductRecord", CreateTestProductRecord(productId, "productName", 3), productName);
			// Register returns the server error before counting activations, so no further call is
			// scripted.
			m_mockIRegistrationDataSource.ExpectAndReturn("GetRegistrationRecord", new RegistrationRecord(0, activationCode, null, productId), activationCode, productId);
			Assert.AreEqual(ERegistrationResult.FAILURE_SERVER_ERROR, m_registrationComponent.Register(activationCode, serialNumber, productName));
		}

		[Test]
		public void test_ComputerBased_Record_SameSerialNumber()
		{
			string activationCode = "activationCode";
			string serialNumber = "serialNumber";
			string productName = "productName";
			int productId = 1;

			m_mockIRegistrationDataSource.ExpectAndReturn("GetProductRecord", CreateTestProductRecord(productId, "productName", 3), productName);
			// A matching serial returns SUCCESS at once, with no activation count and no insert.
			m_mockIRegistrationDataSource.ExpectAndReturn("GetRegistrationRecord", new RegistrationRecord(0, activationCode, serialNumber, productId), activationCode, productId);
			Assert.AreEqual(ERegistrationResult.SUCCESS, m_registrationComponent.Register(activationCode, serialNumber, productName));
		}

		[Test]
		public void test_ComputerBased_Record_MismatchSerialNumber_ActivationsAvailable()
		{
			string activationCode = "activationCode";
			string serialNumber = "serialNumber";
			string differentSerialNumber = "diff";
			string productName = "productName";
			int productId = 1;

			m_mockIRegistrationDataSource.ExpectAndReturn("GetProductRecord", CreateTestProductRecord(productId, "productName", 3), productName);
			// The stored serial "diff" differs from the one supplied, which sends Register to
			// re-register under the new serial if the limit allows.
			m_mockIRegistrationDataSource.ExpectAndReturn("GetRegistrationRecord", new RegistrationRecord(0, activationCode, differentSerialNumber, productId), activationCode, productId);
			m_mockIRegistrationDataSource.ExpectAndReturn("GetCurrentNumberOfActivationsForSerialNumber", 2, productId, serialNumber);
			m_mockIRegistrationDataSource.ExpectAndReturn("InsertRegistrationRecord", 0, activationCode, serialNumber, productId);
			// Register removes the row under the old serial before inserting under the new one,
			// and Verify needs both calls to have happened.
			m_mockIRegistrationDataSource.ExpectAndReturn("RemoveRegistrationRecord", true, activationCode, differentSerialNumber, productId);
			Assert.AreEqual(ERegistrationResult.SUCCESS, m_registrationComponent.Register(activationCode, serialNumber, productName));
		}

		[Test]
		public void test_ComputerBased_Record_MismatchSerialNumber_NoActivationsAvailable()
		{
			string activationCode = "activationCode";
			string serialNumber = "serialNumber";
			string differentSerialNumber = "diff";
			string productName = "productName";
			int productId = 1;

			m_mockIRegistrationDataSource.ExpectAndReturn("GetProductRecord", CreateTestProductRecord(productId, "productName", 3), productName);
			m_mockIRegistrationDataSource.ExpectAndReturn("GetRegistrationRecord", new RegistrationRecord(0, activationCode, differentSerialNumber, productId), activationCode, productId);
			// With the limit reached, nothing is removed or inserted, so the old registration
			// stays as it was.
			m_mockIRegistrationDataSource.ExpectAndReturn("GetCurrentNumberOfActivationsForSerialNumber", 3, productId, serialNumber);
			Assert.AreEqual(ERegistrationResult.FAILURE_INVALID_SERIAL_NUMBER, m_registrationComponent.Register(activationCode, serialNumber, productName));
		}

		[Test]
		public void test_Register_NoActivationCode()
		{
			string activationCode = "Invalid";
			string serialNumber = "serialNumber";
			string productName = "productName";
			int productId = 1;

			RegistrationRecord registrationRecord = null;

			// With -1 as the limit, the test expects the branch for codes that are not
			// computer-generated, where a missing record fails without any activation count.
			m_mockIRegistrationDataSource.ExpectAndReturn("GetProductRecord", CreateTestProductRecord(productId, productName, -1), productName);
			m_mockIRegistrationDataSource.ExpectAndReturn("GetRegistrationRecord", registrationRecord, activationCode, productId);
			Assert.AreEqual(ERegistrationResult.FAILURE_UNKNOWN_ACTIVATION_CODE, m_registrationComponent.Register(activationCode, serialNumber, productName));
		}

		[Test]
		public void test_Register_NoAssociatedSerialNumber()
		{
			string activationCode = "activationCode";
			// Starts null only so the scripted record has no serial; it is reassigned before
			// Register is called.
			string serialNumber = null;
			string productName = "productName";
			int productId = 1;

			m_mockIRegistrationDataSource.ExpectAndReturn("GetProductRecord", CreateTestProductRecord(productId, productName, -1), productName);
			RegistrationRecord registrationRecord = new RegistrationRecord(1, activationCode, serialNumber, productId);
			m_mockIRegistrationDataSource.ExpectAndReturn("GetRegistrationRecord", registrationRecord, activationCode, productId);
			// The mock is given the very record instance it returns, so the argument Register
			// passes back matches.
			m_mockIRegistrationDataSource.ExpectAndReturn("UpdateSerialNumber", true, registrationRecord, false);
			serialNumber = "serialNumber";
			Assert.AreEqual(ERegistrationResult.SUCCESS, m_registrationComponent.Register(activationCode, serialNumber, productName));
			// Register writes the new serial into the fetched record object itself, which is
			// visible here because the mock returned this exact instance.
			Assert.AreEqual(serialNumber, registrationRecord.SerialNumber);
		}

		[Test]
		public void test_Register_FailedToUpdateSerialNumber()
		{
			string activationCode = "activationCode";
			string serialNumber = null;
			string productName = "productName";
			int productId = 1;

			m_mockIRegistrationDataSource.ExpectAndReturn("GetProductRecord", CreateTestProductRecord(productId, productName, -1), productName);
			RegistrationRecord registrationRecord = new RegistrationRecord(1, activationCode, serialNumber, productId);
			m_mockIRegistrationDataSource.ExpectAndReturn("GetRegistrationRecord", registrationRecord, activationCode, productId);
			// A failed update turns into FAILURE_UPDATE_ERROR.
			m_mockIRegistrationDataSource.ExpectAndReturn("UpdateSerialNumber", false, registrationRecord, false);
			serialNumber = "serialNumber";
			Assert.AreEqual(ERegistrationResult.FAILURE_UPDATE_ERROR, m_registrationComponent.Register(activationCode, serialNumber, productName));
			// The serial is set on the record before the update call, so it stays changed even
			// though the update reports failure.
			Assert.AreEqual(serialNumber, registrationRecord.SerialNumber);
		}

		[Test]
		public void test_Register_ValidSerialNumber()
		{
			string activationCode = "activationCode";
			string serialNumber = "serialNumber";
			string productName = "productName";
			int productId = 1;

			m_mockIRegistrationDataSource.ExpectAndReturn("GetProductRecord", CreateTestProductRecord(productId, productName, -1), productName);
			RegistrationRecord registrationRecord = new RegistrationRecord(1, activationCode, serialNumber, productId);
			m_mockIRegistrationDataSource.ExpectAndReturn("GetRegistrationRecord", registrationRecord, activationCode, productId);
			// Ensures that a matching serial never leads to a write.
			m_mockIRegistrationDataSource.ExpectNoCall("UpdateSerialNumber", typeof(RegistrationRecord), typeof(bool));
			Assert.AreEqual(ERegistrationResult.SUCCESS, m_registrationComponent.Register(activationCode, serialNumber, productName));
		}

		[Test]
		public void test_Register_InvalidSerialNumber()
		{
			string activationCode = "activationCode";
			string serialNumber = "serialNumber";
			string productName = "productName";
			int productId = 1;

			m_mockIRegistrationDataSource.ExpectAndReturn("GetProductRecord", CreateTestProductRecord(productId, productName, -1), productName);
			RegistrationRecord registrationRecord = new RegistrationRecord(1, activationCode, serialNumber, productId);
			m_mockIRegistrationDataSource.ExpectAndReturn("GetRegistrationRecord", registrationRecord, activationCode, productId);
			// Passing "Illegal" against the stored "serialNumber" hits the mismatch branch;
			// without computer-generated codes there is no retry, so no more calls are scripted.
			Assert.AreEqual(ERegistrationResult.FAILURE_INVALID_SERIAL_NUMBER, m_registrationComponent.Register(activationCode, "Illegal", productName));
		}

		[Test]
		public void test_Register_ProductName_Mismatch()
		{
			string activationCode = "activationCode";
			string serialNumber = "serialNumber";
			string productName = "productName";

			m_mockIRegistrationDataSource.ExpectAndReturn("GetProductRecord", null, productName);
			// Same path as test_ComputerBased_InvalidProductName: the product lookup alone decides
			// the result.
			Assert.AreEqual(ERegistrationResult.FAILURE_INVALID_PRODUCT_NAME, m_registrationComponent.Register(activationCode, serialNumber, productName));
		}

	}
}
