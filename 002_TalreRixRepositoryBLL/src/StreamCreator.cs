/*
 * Factory for the file streams and binary readers and writers used by the repository. All of them
 * are built on AdvancedFileStream, so each stream is tagged with the name of the method that asked
 * for it. Public entry points compute that name with GetPreviousMethodName themselves before
 * calling an inner overload, so the stack frame read belongs to the outside caller.
 */
using System.Diagnostics;
using System.IO;
using System.Threading;

using TalreRix.RepositoryBLL.Interfaces;

namespace TalreRix.RepositoryBLL
{
public static class StreamCreator
{
	public static FileStream GetReadStream(string fileName)
	{
		return GetReadStream(fileName, GetPreviousMethodName());
	}

	private static FileStream GetReadStream(string fileName, string methodName)
    {
        // Checked before opening, so a missing file raises FileNotFoundException naming the path.
        if (File.Exists(fileName) == false)
            throw new FileNotFoundException("File not found: " + fileName);
        return new AdvancedFileStream(methodName, fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
    }

    public static FileStream GetCreatingStream(string fileName)
    {
        return GetCreatingStream(fileName, GetPreviousMethodName());
    }

    public static FileStream GetCreatingStream(string fileName, string methodName)
    {
        // Create truncates an existing file. Other handles may read the file but not write to it
        // while it is open.
        return new AdvancedFileStream(methodName, fileName, FileMode.Create, FileAccess.Write, FileShare.Read);
    }

    public static FileStream GetReadWriteStreamWithLock(string fileName, IErrorManager errorManager)
	{
		return new AdvancedFileStream(GetPreviousMethodName(), fileName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite, errorManager);
	}

	public static BinaryWriter GetAppendingWriter(string filename)
	{
        var stream = GetReadWriteStream(filename);
        // Positions at the end so that writes append to the existing content. The recorded caller
        // here is GetAppendingWriter itself, since it calls GetReadWriteStream, which reads the
        // name.
        stream.Seek(0, SeekOrigin.End);
        return new BinaryWriter(stream);
	}

    public static FileStream GetReadWriteStream(string fileName)
    {
        return new AdvancedFileStream(GetPreviousMethodName(), fileName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
	}

    public static FileStream GetReadWriteStreamAsync(string fileName)
    {
        // 64 KB buffer with asynchronous I/O enabled.
        return new AdvancedFileStream(GetPreviousMethodName(), fileName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite, 65536, true);
    }

	public static BinaryReader GetBinaryReader(string fileName)
	{
        return new BinaryReader(GetReadStream(fileName, GetPreviousMethodName()));
	}

	public static BinaryWriter GetBinaryWriter(string fileName)
	{
        return new BinaryWriter(GetCreatingStream(fileName, GetPreviousMethodName()));
	}

    private static string GetPreviousMethodName()
    {
        // Frame 0 is this method, frame 1 is the StreamCreator method that called it, and frame 2
        // is that method's caller, whose type and method name are returned as Type.Method. With
        // too few frames the name is empty.
        var st = new StackTrace(Thread.CurrentThread, true);
        if (st.FrameCount <= 2)
            return string.Empty;
        var sf = st.GetFrame(2);
        if (sf == null)
            return string.Empty;
        var mi = (sf.GetMethod());
        return mi.ReflectedType.Name + "." + mi.Name;
    }
}
}
