// Stand-in for the Windows Script Host object model (IWshRuntimeLibrary), which these machines lack:
// a shortcut is saved as a small text file at its path, naming its target and working folder.
using System.IO;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string TargetPath { get; set; }
        string WorkingDirectory { get; set; }
        void Save();
    }

    public class WshShell
    {
        public object CreateShortcut(string PathLink)
        {
            return new WshShortcut(PathLink);
        }
    }

    class WshShortcut : IWshShortcut
    {
        private readonly string _path;

        public WshShortcut(string path)
        {
            _path = path;
        }

        public string TargetPath { get; set; }
        public string WorkingDirectory { get; set; }

        public void Save()
        {
            File.WriteAllText(_path, "TargetPath=" + TargetPath + "\r\nWorkingDirectory=" + WorkingDirectory + "\r\n");
        }
    }
}
