// Plain stand-in for the Android renderer of the ImageCircle plug-in (Xam.Plugins.Forms.ImageCircle),
// which is not served: nothing draws here, so Init has nothing to register.
namespace ImageCircle.Forms.Plugin.Droid
{
    public static class ImageCircleRenderer
    {
        public static void Init()
        {
        }
    }
}
