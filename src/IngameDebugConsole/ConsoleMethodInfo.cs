using System;
using System.Reflection;

namespace IngameDebugConsole
{
	// Stores information about a specific command method
	public class ConsoleMethodInfo
	{
		// Delegate method that's bound to the command
		public readonly MethodInfo method;

		// Parameter types of the delegate method
		public readonly Type[] parameterTypes;

		// The object that the method is attached to (null for static methods)
		public readonly object instance;

		// Method's signature
		public readonly string signature;

		public ConsoleMethodInfo( MethodInfo method, Type[] parameterTypes, object instance, string signature )
		{
			this.method = method;
			this.parameterTypes = parameterTypes;
			this.instance = instance;
			this.signature = signature;
		}

		// Check if the method is still valid or not (e.g. attached object may have been destroyed)
		public bool IsValid()
		{
			if( !method.IsStatic )
			{
				// Equals(null) also catches destroyed Unity objects whose reference is still set;
				// static methods need no instance.
				if( instance == null || instance.Equals( null ) )
					return false;
			}

			return true;
		}
	}
}
