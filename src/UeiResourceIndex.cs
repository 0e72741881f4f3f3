using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

/// <summary>
/// Reads the installed game's resource index from its data folder: the ResourceManager container
/// in globalgamemanagers, and the object table of each file its entries point into. Uses no Unity
/// API, so it can run off the main thread.
/// </summary>
internal static class UeiResourceIndex
{
    private const int GameObjectClass = 1;
    private const int ResourceManagerClass = 147;

    internal sealed class Result
    {
        internal string[] Paths = Array.Empty<string>();
        internal string[] UnavailableFiles = Array.Empty<string>();
    }

    /// <summary>
    /// Returns each container path whose object is a GameObject, once, sorted ignoring case. A file
    /// that can't be read is listed in UnavailableFiles and its paths are left out; an unreadable
    /// globalgamemanagers throws.
    /// </summary>
    internal static Result Read(string dataDirectory)
    {
        SerializedFile managers = SerializedFile.Open(Path.Combine(dataDirectory, "globalgamemanagers"));
        var files = new Dictionary<string, SerializedFile>(StringComparer.OrdinalIgnoreCase);
        var unavailable = new List<string>();
        var paths = new SortedSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (ObjectInfo manager in managers.Objects.Values)
        {
            if (manager.ClassId != ResourceManagerClass)
            {
                continue;
            }
            // The container: a count, then pairs of a path and a pointer (a file index into the
            // externals, 0 for this file, and the object's path id).
            Reader data = managers.At(manager.Start);
            int count = data.Int();
            for (int i = 0; i < count; i++)
            {
                string path = Encoding.UTF8.GetString(data.Bytes(data.Int()));
                data.Align();
                int fileId = data.Int();
                long pathId = data.Long();
                SerializedFile target = managers;
                if (fileId > 0)
                {
                    // Only the file name counts; externals may carry a folder of the build machine.
                    string name = Path.GetFileName(managers.Externals[fileId - 1].Replace('\\', '/'));
                    if (!files.TryGetValue(name, out target))
                    {
                        try
                        {
                            target = SerializedFile.Open(Path.Combine(dataDirectory, name));
                        }
                        catch (Exception)
                        {
                            target = null;
                            unavailable.Add(name);
                        }
                        files.Add(name, target);
                    }
                }
                if (target != null && target.Objects.TryGetValue(pathId, out ObjectInfo info) && info.ClassId == GameObjectClass)
                {
                    paths.Add(path);
                }
            }
        }
        return new Result { Paths = new List<string>(paths).ToArray(), UnavailableFiles = unavailable.ToArray() };
    }

    private struct ObjectInfo
    {
        internal long Start;
        internal int ClassId;
    }

    /// <summary>The header, type list, object table and externals of one serialized file.</summary>
    private sealed class SerializedFile
    {
        internal readonly Dictionary<long, ObjectInfo> Objects = new Dictionary<long, ObjectInfo>();
        internal readonly List<string> Externals = new List<string>();
        private byte[] _bytes;
        private bool _bigEndian;

        internal static SerializedFile Open(string path)
        {
            var file = new SerializedFile { _bytes = File.ReadAllBytes(path) };
            // The header is always big-endian; the version decides its length.
            // Metadata size and file size, then the version, the data offset, and the byte order of
            // the rest with three reserved bytes.
            var header = new Reader(file._bytes, 0, true);
            header.Int();
            header.Int();
            int version = header.Int();
            long dataOffset = (uint)header.Int();
            file._bigEndian = header.Bytes(4)[0] != 0;
            if (version < 17 || version > 22)
            {
                throw new InvalidDataException("Unsupported serialized file version " + version + ".");
            }
            // From 22 the sizes and the data offset are repeated as 64-bit values, so that large
            // files fit; only that offset counts then.
            if (version >= 22)
            {
                header.Int();
                header.Long();
                dataOffset = header.Long();
                header.Long();
            }

            // The engine version string and the target platform come before the type-tree flag.
            var meta = new Reader(file._bytes, header.Position, file._bigEndian);
            meta.CString();
            meta.Int();
            bool typeTree = meta.Bytes(1)[0] != 0;
            var classIds = new List<int>();
            int typeCount = meta.Int();
            for (int i = 0; i < typeCount; i++)
            {
                // The stripped flag and script index, then a type hash; a script (class 114) also
                // carries its script's hash.
                int classId = meta.Int();
                meta.Bytes(3);
                meta.Bytes(classId == 114 ? 32 : 16);
                if (typeTree)
                {
                    // Nodes grew by a reference-type hash in 19; 21 added a list of dependencies.
                    int nodes = meta.Int();
                    int strings = meta.Int();
                    meta.Bytes(nodes * (version >= 19 ? 32 : 24) + strings);
                    if (version >= 21)
                    {
                        meta.Bytes(meta.Int() * 4);
                    }
                }
                classIds.Add(classId);
            }
            int objectCount = meta.Int();
            for (int i = 0; i < objectCount; i++)
            {
                meta.Align();
                // Path id, start from the data offset (64-bit from 22), size, and type index.
                long pathId = meta.Long();
                long start = version >= 22 ? meta.Long() : (uint)meta.Int();
                meta.Int();
                int typeIndex = meta.Int();
                file.Objects[pathId] = new ObjectInfo { Start = dataOffset + start, ClassId = classIds[typeIndex] };
            }
            // Script references (a file index and an aligned local id) are only skipped.
            int scriptCount = meta.Int();
            for (int i = 0; i < scriptCount; i++)
            {
                meta.Int();
                meta.Align();
                meta.Long();
            }
            int externalCount = meta.Int();
            for (int i = 0; i < externalCount; i++)
            {
                // An unused asset path, the file's GUID and type, then its path.
                meta.CString();
                meta.Bytes(20);
                file.Externals.Add(meta.CString());
            }
            return file;
        }

        internal Reader At(long position) => new Reader(_bytes, position, _bigEndian);
    }

    /// <summary>Reads numbers in the given byte order; Align pads to 4 from the file's start.</summary>
    private sealed class Reader
    {
        private readonly byte[] _bytes;
        private readonly bool _bigEndian;

        internal Reader(byte[] bytes, long position, bool bigEndian)
        {
            _bytes = bytes;
            Position = position;
            _bigEndian = bigEndian;
        }

        internal long Position { get; private set; }

        internal byte[] Bytes(int count)
        {
            if (count < 0 || Position + count > _bytes.Length)
            {
                throw new EndOfStreamException("The serialized file ends early.");
            }
            var result = new byte[count];
            Array.Copy(_bytes, Position, result, 0, count);
            Position += count;
            return result;
        }

        internal int Int() => BitConverter.ToInt32(Ordered(4), 0);
        internal long Long() => BitConverter.ToInt64(Ordered(8), 0);

        internal void Align() => Position = (Position + 3) / 4 * 4;

        internal string CString()
        {
            long end = Array.IndexOf(_bytes, (byte)0, (int)Position);
            if (end < 0)
            {
                throw new EndOfStreamException("The serialized file ends inside a string.");
            }
            string text = Encoding.UTF8.GetString(_bytes, (int)Position, (int)(end - Position));
            Position = end + 1;
            return text;
        }

        private byte[] Ordered(int count)
        {
            byte[] bytes = Bytes(count);
            if (_bigEndian == BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }
            return bytes;
        }
    }
}
