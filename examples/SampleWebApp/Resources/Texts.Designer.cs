namespace SampleWebApp.Resources
{
    /// <summary>The strings of Texts.resx (public, so that pages can bind to them).</summary>
    public class Texts
    {
        private static readonly System.Resources.ResourceManager ResourceManager = new System.Resources.ResourceManager("SampleWebApp.Resources.Texts", typeof(Texts).Assembly);

        public static string Title => ResourceManager.GetString("Title");
    }
}
