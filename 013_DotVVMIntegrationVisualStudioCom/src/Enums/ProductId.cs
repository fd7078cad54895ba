/*
 * Numbers the licensed products with explicit values, and 4 is not assigned.
 */
namespace DotVVM.Integration.VisualStudio.Common.Enums
{
    public enum ProductId
    {
        Extension = 1,
        Bootstrap = 2,
        BusinessPack = 3,
        TailwindUi = 5
    }
}
