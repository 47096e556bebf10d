// Stand-in for NMock's DynamicMock: the members TestRegistrationComponent calls, on System.Reflection.DispatchProxy.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace NMock
{
	public class DynamicMock
	{
		// For each method name, the calls still expected, in order: the result first, then the arguments.
		private Dictionary<string, Queue<object[]>> m_expectations = new Dictionary<string, Queue<object[]>>();
		private List<string> m_noCalls = new List<string>();
		private object m_mockInstance;

		/// <summary>
		/// DispatchProxy.Create accepts only interfaces, so this stub throws for a class type,
		/// where NMock's DynamicMock can also mock a class through its virtual members.
		/// </summary>
		public DynamicMock(Type type)
		{
			m_mockInstance = DispatchProxy.Create(type, typeof(MockProxy));
			((MockProxy)m_mockInstance).m_mock = this;
		}

		public object MockInstance
		{
			get
			{
				return m_mockInstance;
			}
		}

		public void ExpectAndReturn(string methodName, object result, params object[] args)
		{
			if (!m_expectations.ContainsKey(methodName))
			{
				m_expectations[methodName] = new Queue<object[]>();
			}
			object[] expectation = new object[args.Length + 1];
			expectation[0] = result;
			args.CopyTo(expectation, 1);
			m_expectations[methodName].Enqueue(expectation);
		}

		public void ExpectNoCall(string methodName, params Type[] argTypes)
		{
			m_noCalls.Add(Signature(methodName, argTypes));
		}

		public void Verify()
		{
			foreach (KeyValuePair<string, Queue<object[]>> expectations in m_expectations)
			{
				if (expectations.Value.Count > 0)
				{
					throw new InvalidOperationException(string.Format("{0} was expected {1} more time(s)", expectations.Key, expectations.Value.Count));
				}
			}
		}

		private static string Signature(string methodName, Type[] argTypes)
		{
			return methodName + "(" + string.Join<Type>(", ", argTypes) + ")";
		}

		private object Call(MethodInfo method, object[] args)
		{
			ParameterInfo[] parameters = method.GetParameters();
			string signature = Signature(method.Name, Array.ConvertAll(parameters, parameter => parameter.ParameterType));
			if (m_noCalls.Contains(signature))
			{
				throw new InvalidOperationException(signature + " was called, and no call was expected");
			}

			Queue<object[]> expectations;
			if (!m_expectations.TryGetValue(method.Name, out expectations) || expectations.Count == 0)
			{
				throw new InvalidOperationException(method.Name + " was called unexpectedly");
			}
			object[] expectation = expectations.Dequeue();
			if (expectation.Length != args.Length + 1)
			{
				throw new InvalidOperationException(method.Name + " was called with another number of arguments");
			}
			for (int i = 0; i < args.Length; i++)
			{
				// Expected arguments are matched only with object.Equals; NMock also lets an
				// expected argument be a constraint that tests the actual value.
				if (!object.Equals(expectation[i + 1], args[i]))
				{
					throw new InvalidOperationException(string.Format("{0} was called with {1} = {2}, {3} was expected", method.Name, parameters[i].Name, args[i], expectation[i + 1]));
				}
			}
			return expectation[0];
		}

		private class MockProxy : DispatchProxy
		{
			internal DynamicMock m_mock;

			protected override object Invoke(MethodInfo method, object[] args)
			{
				return m_mock.Call(method, args);
			}
		}
	}
}
