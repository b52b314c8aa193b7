/*
 * A Button subclass adding no members; it behaves exactly like Button.
 */
using Xamarin.Forms;

namespace Common.Core.Controls
{
    public class CustomButton : Button
    {
    }
}
