namespace SmartTask.Model
{
    /// <summary>
    /// A task folder of the side menu (SMARTTASKS.GETFOLDERS); Code is sent back as FOLDERID.
    /// </summary>
    public class Folder
    {
        public Folder()
        {
        }

        public Folder(string code, string name, int count = 0)
        {
            Code = code;
            Name = name;
            Count = count;
        }

        public string Code { get; set; }
        public string Name { get; set; }
        public int Count { get; set; }
    }
}
