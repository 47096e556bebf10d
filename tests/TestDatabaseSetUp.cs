/*
 * Before any test runs, builds a SQLite database in a new temporary directory from the
 * Registration.sql script plus one product row, then publishes its connection string through
 * REGISTRATION_CONNECTION_STRING for the fixtures to read. If that variable is already set,
 * nothing is created.
 */
using System;
using System.IO;
using Microsoft.Data.Sqlite;
using NUnit.Framework;

namespace RegistrationService
{
	/// <summary>
	/// Makes a fresh SQLite database from Registration.sql, with one product, when REGISTRATION_CONNECTION_STRING is not set.
	/// </summary>
	[SetUpFixture]
	public class TestDatabaseSetUp
	{
		[OneTimeSetUp]
		public void CreateDatabase()
		{
			if (Environment.GetEnvironmentVariable("REGISTRATION_CONNECTION_STRING") != null)
			{
				return;
			}

			string path = Path.Combine(Directory.CreateTempSubdirectory("registration").FullName, "Registration.db");
			string connectionString = "Data Source=" + path;
			using (SqliteConnection connection = new SqliteConnection(connectionString))
			{
				connection.Open();
				using (SqliteCommand command = connection.CreateCommand())
				{
					command.CommandText = File.ReadAllText(Path.Combine(TestContext.CurrentContext.TestDirectory, "Registration.sql"))
						+ "INSERT INTO Products (prName, prHasPCVersion, prHasMacVersion, prIsMultiActivations) VALUES ('Product', 1, 1, 0);";
					command.ExecuteNonQuery();
				}
			}
			// Set only after the script has run, so a failed script leaves the variable unset.
			Environment.SetEnvironmentVariable("REGISTRATION_CONNECTION_STRING", connectionString);
		}
	}
}
