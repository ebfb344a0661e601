/*
 * Holds the file name, argument string and verb that describe a process to start, as plain
 * settable values with no validation. Every value starts as null unless the two-argument
 * constructor sets the file name and arguments.
 */
namespace InTheHand.Diagnostics
{
	/// <summary>
	/// Used for starting processes - emulates the full .NET version
	/// </summary>
	/// <exclude />
	public sealed class ProcessStartInfo
	{
		/// <summary>
		/// Internal so other types in this assembly can read the values directly without going
		/// through the properties.
		/// </summary>
		internal string fileName;
		internal string arguments;
		internal string verb;

		/// <summary>
		/// Creates an instance
		/// </summary>
		public ProcessStartInfo()
		{
		}

		/// <summary>
		/// Creates an instance
		/// </summary>
		public ProcessStartInfo(string fileName, string arguments)
		{
			this.fileName = fileName;
			this.arguments = arguments;
		}

		/// <summary>
		/// Gets or sets the command-line arguments to use when starting the application
		/// </summary>
		public string Arguments
		{
			get { return arguments; }
			set { arguments = value; }
		}

		/// <summary>
		/// Gets or sets the application or document to start
		/// </summary>
		public string FileName
		{
			get { return fileName; }
			set { fileName = value; }
		}

		public string Verb
		{
			get { return verb; }
			set { verb = value; }
		}
	}
}
