/*
 * The numbers are the discriminator values stored in VideoComplexTypeId.
 */
namespace ElmeRex.Context.Models
{
    public enum VideoComplexTypeEnum
    {
        Piran = 1,
        Bsp = 2
    }
}
