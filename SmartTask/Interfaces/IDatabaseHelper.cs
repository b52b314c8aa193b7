/*
 * Declares how a local file's path is looked up from its file name.
 */
namespace SmartTask.Interfaces
{
    public interface IDatabaseHelper
    {
        string GetLocalFilePath(string filename);
    }
}
