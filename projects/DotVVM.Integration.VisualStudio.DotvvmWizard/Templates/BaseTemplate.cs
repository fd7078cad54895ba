using System;
using System.Globalization;
using System.Text;
using DotVVM.Integration.VisualStudio.DotvvmWizard.Templates.Samples;

namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Templates
{
    /// <summary>
    /// Base of every generated sample template. A template writes its output through Write into
    /// GenerationEnvironment, sets FilePath (relative to the project folder) in TransformText, and
    /// tells from ViewModel whether its file belongs in the sample.
    /// </summary>
    public abstract class BaseTemplate
    {
        private StringBuilder generationEnvironment;

        public SampleTemplateViewModel ViewModel { get; set; }

        /// <summary>
        /// Path of the generated file, relative to the project folder.
        /// </summary>
        public string FilePath { get; set; }

        public virtual bool AddToProject => true;

        public virtual Encoding Encoding => Encoding.UTF8;

        protected StringBuilder GenerationEnvironment
        {
            get => generationEnvironment ?? (generationEnvironment = new StringBuilder());
            set => generationEnvironment = value;
        }

        protected ToStringInstanceHelper ToStringHelper { get; } = new ToStringInstanceHelper();

        public abstract string TransformText();

        public void Write(string textToAppend)
        {
            if (!string.IsNullOrEmpty(textToAppend))
            {
                GenerationEnvironment.Append(textToAppend);
            }
        }

        public class ToStringInstanceHelper
        {
            public IFormatProvider FormatProvider { get; set; } = CultureInfo.InvariantCulture;

            public string ToStringWithCulture(object objectToConvert)
            {
                if (objectToConvert == null)
                {
                    throw new ArgumentNullException(nameof(objectToConvert));
                }

                return objectToConvert is IConvertible convertible
                    ? convertible.ToString(FormatProvider)
                    : objectToConvert.ToString();
            }
        }
    }
}
