/*
 * Severity levels that label trace messages.
 */
using System;

namespace DotVVM.Integration.VisualStudio.Logging
{
	public enum TraceCategory
	{
		Info,
		Exception,
		Warning
	}
}
