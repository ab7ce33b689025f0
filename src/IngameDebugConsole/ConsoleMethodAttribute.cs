using System;

namespace IngameDebugConsole
{
	// An attribute for marking methods as command methods to be added to the IngameDebugConsole.
	// [ConsoleMethod("command", "description")] binds the method below this attribute to the
	// specified command name; the description is used as the command's help text.

	[AttributeUsage( AttributeTargets.Method, Inherited = false, AllowMultiple = true )]
	public class ConsoleMethodAttribute : Attribute
	{
		// Command name
		private string m_command;

		// Command description
		private string m_description;

		/// <summary>
		/// AllowMultiple lets one method be registered under several command names, each with its
		/// own help text.
		/// </summary>
		public ConsoleMethodAttribute( string command, string description )
		{
			m_command = command;
			m_description = description;
		}

		public string Command { get { return m_command; } }
		public string Description { get { return m_description; } }
	}
}
