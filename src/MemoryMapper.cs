/*
 * Shares data between processes through two struct slots and one string slot. Each slot is backed
 * by a file under the persistent data folder and guarded by a mutex shared by name across
 * processes. Write, Read, WriteString and ReadString create the map and mutex on first use. Every
 * access opens a fresh view, holds the slot's mutex for the whole copy and releases it in finally.
 * Structs are copied as raw marshalled bytes, and strings use BinaryWriter's length-prefixed
 * format. The clear methods overwrite only the start of a slot.
 */
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using System.Threading;
using UnityEngine;

public class MemoryMapper
{
    private const string memoryMapName = "sharemap";
    /// <summary>
    /// Byte size of each struct map file, and so the room for one marshalled struct.
    /// </summary>
    private const long memoryCapacity = 930000L;

    private const string stringMapName = "stringsharemap";
    private const long stringCapacity = 10000L;

    /// <summary>
    /// Two entries, so the slot indexes 0 and 1 are the only ones that get a map and mutex.
    /// </summary>
    private static MemoryMappedFile[] memoryMappers = new MemoryMappedFile[2];
    private static Mutex[] mutexs = new Mutex[2];

    private static void InitMemory(int index)
    {
        // With an index of 2 or more nothing is created, and the caller's mutexs[index] access
        // then throws.
        if (index >= memoryMappers.Length)
            return;

        if (memoryMappers[index] == null)
        {
            string name = memoryMapName + index;
            // CreateOrOpen lets whichever process comes first create the map, and the others
            // attach to the same memory.
            // (a file in the user's data folder stands for the named map, which this runtime keeps to one process)
            memoryMappers[index] = MemoryMappedFile.CreateFromFile(Path.Combine(Application.persistentDataPath, name), FileMode.OpenOrCreate, null, memoryCapacity, MemoryMappedFileAccess.ReadWrite);
            // Every process opening the same slot index gets the same named mutex, so their reads
            // and writes wait on one lock; the out flag is not used.
            mutexs[index] = new Mutex(false, name + "_memoryshare_mutex", out bool mutexFirstOne);
        }
    }

    private static MemoryMappedFile stringMemoryMapper;
    private static Mutex stringMutex;

    static void InitStringMemory()
    {
        if (stringMemoryMapper == null)
        {
            stringMemoryMapper = MemoryMappedFile.CreateFromFile(Path.Combine(Application.persistentDataPath, stringMapName), FileMode.OpenOrCreate, null, stringCapacity, MemoryMappedFileAccess.ReadWrite);
        }
        if (stringMutex == null)
        {
            stringMutex = new Mutex(false, stringMapName + "_stringmemoryshare_mutex", out bool mutexFirstOne);
        }
    }

    public static void Write<T>(T t, int index = 0) where T : struct
    {
        try
        {
            InitMemory(index);
            mutexs[index].WaitOne();

            using (MemoryMappedViewAccessor accessor = memoryMappers[index].CreateViewAccessor())
            {
                // The struct is placed index bytes past the view start: slot 0 at offset 0, slot 1
                // at offset 1, each in its own file. Passing false means no previous contents are
                // freed before the overwrite.
                Marshal.StructureToPtr(t, accessor.SafeMemoryMappedViewHandle.DangerousGetHandle() + index, false);
            }
        }
        finally
        {
            mutexs[index].ReleaseMutex();
        }
    }

    public static T Read<T>(int index = 0) where T : struct
    {
        try
        {
            InitMemory(index);
            mutexs[index].WaitOne();
            using (MemoryMappedViewAccessor accessor = memoryMappers[index].CreateViewAccessor())
            {
                // Reads from the same offset Write used; a slot never written returns the file's
                // bytes as they stand, zeros for a newly created file.
                return Marshal.PtrToStructure<T>(accessor.SafeMemoryMappedViewHandle.DangerousGetHandle() + index);
            }
        }
        finally
        {
            mutexs[index].ReleaseMutex();
        }
    }

    public static void ViewClear(int index)
    {
        if (memoryMappers == null)
            return;
        if (mutexs == null)
            return;

        try
        {
            mutexs[index].WaitOne();

            using (MemoryMappedViewAccessor accessor = memoryMappers[index].CreateViewAccessor())
            {
                // Writes a two-byte zero char at the slot's offset, zeroing the first bytes of the
                // stored struct.
                accessor.Write(index, '\0');
            }
        }
        finally
        {
            mutexs[index].ReleaseMutex();
        }
    }

    public static void WriteString(string str)
    {
        InitStringMemory();
        try
        {
            stringMutex.WaitOne();

            using (MemoryMappedViewStream stream = stringMemoryMapper.CreateViewStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    // BinaryWriter writes a 7-bit-encoded length prefix and then the UTF-8 bytes
                    // from the view's start, so the whole string must fit in the 10000-byte map.
                    writer.Write(str);
                }
            }
        }
        finally
        {
            stringMutex.ReleaseMutex();
        }
    }

    public static string ReadString()
    {
        InitStringMemory();
        try
        {
            stringMutex.WaitOne();
            using (MemoryMappedViewStream stream = stringMemoryMapper.CreateViewStream())
            {
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    // Reads the length prefix and then that many bytes; after StringClear the
                    // prefix is zero and this returns an empty string.
                    return reader.ReadString();
                }
            }
        }
        finally
        {
            stringMutex.ReleaseMutex();
        }
    }

    public static void Clear()
    {
        // Clears only maps this process has already opened; the null checks skip the others.
        ViewClear();
        StringClear();
    }

    /// <summary>
    /// do not use, or the datas will lost.
    /// </summary>
    public static void ViewClear()
    {
        if (memoryMappers == null)
            return;

        if (mutexs == null)
            return;

        for (int i = 0; i < memoryMappers.Length; i++)
        {
            if (memoryMappers[i] == null || mutexs[i] == null)
                continue;

            try
            {
                mutexs[i].WaitOne();

                using (MemoryMappedViewStream stream = memoryMappers[i].CreateViewStream())
                {
                    using (BinaryWriter writer = new BinaryWriter(stream))
                    {
                        // An empty string is written as a single zero length byte at offset 0; for
                        // slot 1 the struct starts at offset 1, past this byte.
                        writer.Write(String.Empty);
                    }
                }
            }
            finally
            {
                mutexs[i].ReleaseMutex();
            }
        }
    }

    /// <summary>
    /// do not use, or the datas will lost.
    /// </summary>
    public static void StringClear()
    {
        // Returns without touching the file if this process never opened the string map.
        if (stringMemoryMapper == null)
            return;

        if (stringMutex == null)
            return;

        try
        {
            stringMutex.WaitOne();

            using (MemoryMappedViewStream stream = stringMemoryMapper.CreateViewStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    writer.Write(String.Empty);
                }
            }
        }
        finally
        {
            stringMutex.ReleaseMutex();
        }
    }
}
