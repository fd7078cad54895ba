using System;
using System.Text;

namespace DotVVM.Integration.VisualStudio.ExtensionMethods
{
	public static class StringBuilderExtensions
	{
		/// <summary>
		/// Assumes, that sb and content are the same sequence outside of the range &lt;start;start+length&gt; 
		/// </summary>
		public static void SetRange(this StringBuilder sb, int start, int length, string content)
		{
			//if length > content.Length ~ content was deleted
			length = Math.Min(Math.Max(0, content.Length - start), length);
			// Only a negative length given by the caller reaches this point, because
			// the clamped bound cannot be negative.
			if (length < 0) throw new ArgumentException(nameof(length));
			for (int i = 0; i < length; i++)
			{
				// Writes past the end append instead, so start should not exceed sb.Length or the
				// characters end up shifted.
				if (start + i < sb.Length) sb[start + i] = content[start + i];
				else sb.Append(content[start + i]);
			}
		}

	}
}
