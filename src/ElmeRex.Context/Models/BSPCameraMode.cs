/*
 * Camera modes for BSP. No values are set, so Auto is 0.
 */
namespace ElmeRex.Context.Models
{
    public enum BSPCameraMode
    {
        Auto,
        Day,
        Night
    }
}
