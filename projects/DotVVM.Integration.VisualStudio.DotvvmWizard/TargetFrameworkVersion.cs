/*
 * Turns a dotted version of two or three numeric parts into a target framework moniker. Parse
 * splits and converts the parts, and ToTargetFramework joins them after a net prefix.
 */
using System;

namespace DotVVM.Integration.VisualStudio.DotvvmWizard
{
    public class TargetFrameworkVersion
    {
        public int FirstNumber { get; set; }
        public int SecondNumber { get; set; }
        public int ThirdNumber { get; set; }

        public string ToTargetFramework()
        {
            // A zero third part is dropped, so 4.8 and 4.8.0 both give net48, while 4.7.2 gives
            // net472.
            if (ThirdNumber == 0)
                return $"net{FirstNumber}{SecondNumber}";

            return $"net{FirstNumber}{SecondNumber}{ThirdNumber}";
        }

        public static TargetFrameworkVersion Parse(string version)
        {
            var numbers = version.Split('.');

            if (numbers.Length == 2)
                return new TargetFrameworkVersion()
                {
                    FirstNumber = Convert.ToInt32(numbers[0]),
                    SecondNumber = Convert.ToInt32(numbers[1])
                };

            if (numbers.Length == 3)
                return new TargetFrameworkVersion()
                {
                    FirstNumber = Convert.ToInt32(numbers[0]),
                    SecondNumber = Convert.ToInt32(numbers[1]),
                    ThirdNumber = Convert.ToInt32(numbers[2])
                };

            // Any other part count throws here, including a string with no dot. Non-numeric parts
            // make Convert.ToInt32 throw instead.
            throw new ArgumentException("Invalid target framework version format");
        }
    }
}
