// Stand-in for Mono.Android (the Android OS as the app sees it): Java files and file output
// streams over this machine's file system.
using System.IO;

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path)
        {
            Path = path;
        }

        public File(string parent, string child) : this(System.IO.Path.Combine(parent, child))
        {
        }

        public string Path { get; }

        public string AbsolutePath => System.IO.Path.GetFullPath(Path);

        public bool Exists() => System.IO.File.Exists(Path) || Directory.Exists(Path);

        public bool Delete()
        {
            if (System.IO.File.Exists(Path))
                System.IO.File.Delete(Path);
            else if (Directory.Exists(Path) && Directory.GetFileSystemEntries(Path).Length == 0)
                Directory.Delete(Path);
            else
                return false;
            return true;
        }

        public bool Mkdir()
        {
            if (Exists() || !Directory.Exists(System.IO.Path.GetDirectoryName(AbsolutePath)))
                return false;
            Directory.CreateDirectory(Path);
            return true;
        }
    }

    public class FileNotFoundException : IOException
    {
        public FileNotFoundException(string message) : base(message)
        {
        }
    }

    public class FileOutputStream : Java.Lang.Object
    {
        private readonly FileStream stream;

        public FileOutputStream(string name)
        {
            // Java throws FileNotFoundException when the file cannot be opened; here failures come
            // out as the .NET exceptions of FileStream, not as Java.IO.FileNotFoundException.
            stream = new FileStream(name, FileMode.Create, FileAccess.Write);
        }

        public FileOutputStream(File file) : this(file.Path)
        {
        }

        public void Write(byte[] buffer, int offset, int count) => stream.Write(buffer, offset, count);

        public void Flush() => stream.Flush();

        public void Close() => stream.Dispose();
    }
}
