/*
 * Runs an async action up to five times, waiting one second after each failure.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Installer.Logging;

namespace DotVVM.Integration.VisualStudio.Installer.Helpers
{
	public class RetryLogicHelper
	{
		public static async Task Retry(Func<Task> action)
		{
			Exception firstException = null;

			var stringBuilder = new StringBuilder();

			const int attempts = 5;

			for (var i = 1; i <= attempts; i++)
			{
				try
				{
					await action();
					return;
				}
				catch (Exception e)
				{
					if (firstException == null)
						firstException = e;
					stringBuilder.AppendLine($"Attempt {i} failed: {e}");
				}

				await Task.Delay(1000);
			}

			// After five failures, the first exception is tracked and rethrown, wrapped in a new
			// Exception with the same message.
			if (firstException != null)
			{
				Diagnostics.TrackException(firstException, 0, firstException.Message);
				throw new Exception(firstException.Message, firstException);
			}
		}
	}
}
