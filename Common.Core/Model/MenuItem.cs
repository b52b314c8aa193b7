namespace Common.Core.Model
{
    /// <summary>
    /// An entry of a menu. Nothing reads a member of it yet.
    /// </summary>
    public class MenuItem
    {
    }
}
