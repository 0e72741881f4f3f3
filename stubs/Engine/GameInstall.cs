// Stand-in for the installed game's data folder: writes globalgamemanagers (the ResourceManager
// with its container) and resources.assets (the object table) for the resources registered with
// the stand-in Resources, in Unity's serialized-file format (versions 17 to 22), so that a reader
// has real files to read.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public static class GameInstall
    {
        /// <summary>Writes both files of the registered resources into the data folder.</summary>
        public static void Write(string dataDirectory, int version = 22, bool typeTrees = false)
        {
            Directory.CreateDirectory(dataDirectory);
            List<KeyValuePair<string, Object>> assets = Resources.All.ToList();
            // Each object's data is only the UTF-8 bytes of its name, with no length before them
            // and no other field; in Unity's files an object holds its class's serialized fields,
            // and a string there is stored as its length followed by its bytes.
            var objects = assets.Select(a => (ClassId(a.Value), Encoding.UTF8.GetBytes(a.Value.name))).ToList();
            File.WriteAllBytes(Path.Combine(dataDirectory, "resources.assets"), SerializedFile(version, typeTrees, objects, new string[0]));
            var container = assets.Select((a, index) => (a.Key.ToLowerInvariant(), 1, (long)index + 1)).ToList();
            File.WriteAllBytes(Path.Combine(dataDirectory, "globalgamemanagers"),
                SerializedFile(version, typeTrees, new List<(int, byte[])> { (147, ResourceManager(container)) }, new[] { "resources.assets" }));
        }

        /// <summary>Unity's class id of an asset: GameObject 1, Texture2D 28, Material 21, Sprite 213,
        /// TextAsset 49 for anything else.</summary>
        public static int ClassId(Object asset) => asset switch
        {
            GameObject _ => 1,
            Texture2D _ => 28,
            Material _ => 21,
            Sprite _ => 213,
            _ => 49
        };

        /// <summary>The ResourceManager object: its container of (path, fileId, pathId) entries.</summary>
        public static byte[] ResourceManager(IList<(string path, int fileId, long pathId)> container)
        {
            var data = new Writer(false);
            data.Int(container.Count);
            foreach ((string path, int fileId, long pathId) in container)
            {
                byte[] text = Encoding.UTF8.GetBytes(path);
                data.Int(text.Length);
                data.Bytes(text);
                data.Align(4);
                data.Int(fileId);
                data.Long(pathId);
            }
            data.Int(0);
            return data.ToArray();
        }

        /// <summary>A serialized file holding the objects (path ids 1, 2, ...) with their class ids
        /// and data, and the names of the external files.</summary>
        public static byte[] SerializedFile(int version, bool typeTrees, IList<(int classId, byte[] data)> objects, IList<string> externals)
        {
            int headerSize = version >= 22 ? 48 : 20;
            List<int> classIds = objects.Select(o => o.classId).Distinct().ToList();
            var meta = new Writer(false, headerSize);
            meta.CString("2021.3.5f1");
            meta.Int(19);
            meta.Byte(typeTrees ? (byte)1 : (byte)0);
            meta.Int(classIds.Count);
            foreach (int classId in classIds)
            {
                meta.Int(classId);
                meta.Byte(0);
                meta.Short(-1);
                if (classId == 114)
                {
                    meta.Bytes(new byte[16]);
                }
                meta.Bytes(new byte[16]);
                if (typeTrees)
                {
                    // With type trees on, each class gets a single node whose bytes are all zero
                    // and whose string table holds only Base, so the tree describes no fields;
                    // Unity's type trees list every serialized field of the class.
                    byte[] strings = Encoding.ASCII.GetBytes("Base\0");
                    meta.Int(1);
                    meta.Int(strings.Length);
                    meta.Bytes(new byte[version >= 19 ? 32 : 24]);
                    meta.Bytes(strings);
                    if (version >= 21)
                    {
                        meta.Int(0);
                    }
                }
            }
            meta.Int(objects.Count);
            long offset = 0;
            for (int index = 0; index < objects.Count; index++)
            {
                meta.Align(4);
                meta.Long(index + 1);
                if (version >= 22)
                {
                    meta.Long(offset);
                }
                else
                {
                    meta.Int((int)offset);
                }
                meta.Int(objects[index].data.Length);
                meta.Int(classIds.IndexOf(objects[index].classId));
                offset += (objects[index].data.Length + 7) / 8 * 8;
            }
            meta.Int(0);
            meta.Int(externals.Count);
            foreach (string external in externals)
            {
                meta.CString(string.Empty);
                meta.Bytes(new byte[16]);
                meta.Int(0);
                meta.CString(external);
            }
            byte[] metadata = meta.ToArray();
            long dataOffset = (headerSize + metadata.Length + 15) / 16 * 16;
            long fileSize = dataOffset + offset;

            var file = new Writer(true);
            file.Int(version >= 22 ? 0 : metadata.Length);
            file.Int(version >= 22 ? 0 : (int)fileSize);
            file.Int(version);
            file.Int(version >= 22 ? 0 : (int)dataOffset);
            file.Bytes(new byte[4]);
            if (version >= 22)
            {
                file.Int(metadata.Length);
                file.Long(fileSize);
                file.Long(dataOffset);
                file.Long(0);
            }
            file.Bytes(metadata);
            file.Bytes(new byte[dataOffset - headerSize - metadata.Length]);
            foreach ((int _, byte[] data) in objects)
            {
                file.Bytes(data);
                file.Bytes(new byte[(data.Length + 7) / 8 * 8 - data.Length]);
            }
            return file.ToArray();
        }

        private sealed class Writer
        {
            private readonly MemoryStream _stream = new MemoryStream();
            private readonly bool _bigEndian;
            private readonly int _start;

            /// <summary>Start is where these bytes will sit in the file, for alignment.</summary>
            internal Writer(bool bigEndian, int start = 0)
            {
                _bigEndian = bigEndian;
                _start = start;
            }

            internal void Byte(byte value) => _stream.WriteByte(value);
            internal void Bytes(byte[] value) => _stream.Write(value, 0, value.Length);
            internal void Short(short value) => Ordered(BitConverter.GetBytes(value));
            internal void Int(int value) => Ordered(BitConverter.GetBytes(value));
            internal void Long(long value) => Ordered(BitConverter.GetBytes(value));
            internal void CString(string value) => Bytes(Encoding.UTF8.GetBytes(value + "\0"));
            internal byte[] ToArray() => _stream.ToArray();

            internal void Align(int size)
            {
                while ((_start + _stream.Length) % size != 0)
                {
                    _stream.WriteByte(0);
                }
            }

            private void Ordered(byte[] bytes)
            {
                if (_bigEndian == BitConverter.IsLittleEndian)
                {
                    Array.Reverse(bytes);
                }
                Bytes(bytes);
            }
        }
    }
}
