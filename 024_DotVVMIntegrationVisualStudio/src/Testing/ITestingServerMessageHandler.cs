using System;

namespace DotVVM.Integration.VisualStudio.Testing
{
	/// <summary>
	/// Handles one message type; ProcessMessage takes and returns untyped objects.
	/// </summary>
	public interface ITestingServerMessageHandler
	{
		/// <summary>
		/// Gets the message type.
		/// </summary>
		Type MessageType { get; }

		/// <summary>
		/// Processes the message contents.
		/// </summary>
		object ProcessMessage(object message);
	}
}
