/*
 * Two orientations a device can be in: Portrait or Landscape.
 */
namespace Common.Core.Interfaces
{
    public enum DeviceOrientation
    {
        Portrait,
        Landscape
    }
}
