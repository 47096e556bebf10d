using System;
using RegistrationService;

namespace RegistrationExample
{
	/// <summary>
	/// Registers one activation, as the web site does, and prints the result.
	/// </summary>
	public class Program
	{
		public static void Main(string[] args)
		{
			if (args.Length != 4)
			{
				Console.WriteLine("usage: RegistrationExample CONNECTION_STRING ACTIVATION_CODE SERIAL_NUMBER PRODUCT_NAME");
				return;
			}

			RegistrationComponent registrationComponent = new RegistrationComponent(new RegistrationDataSource(args[0]), new ComputerBasedActivationRules());
			Console.WriteLine(registrationComponent.Register(args[1], args[2], args[3]));
		}
	}
}
