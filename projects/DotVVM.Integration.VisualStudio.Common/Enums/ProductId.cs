namespace DotVVM.Integration.VisualStudio.Common.Enums
{
    /// <summary>
    /// Numbering starts at 1, so the default value 0 matches no product; Bootstrap is 2 and
    /// BusinessPack is 3.
    /// </summary>
    public enum ProductId
    {
        /// <summary>
        /// The extension.
        /// </summary>
        Extension = 1,

        /// <summary>
        /// The DotVVM Bootstrap
        /// </summary>
        Bootstrap,

        /// <summary>
        /// The DotVVM Business Pack
        /// </summary>
        BusinessPack
    }
}
