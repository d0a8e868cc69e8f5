// Stand-in for Easy Save 2 (ES2, ES2Reader, ES2Writer, ES2Settings): tagged values in a small binary format, kept in memory, in PlayerPrefs or in a file.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class ES2Settings
{
    public enum SaveLocation
    {
        File,
        PlayerPrefs,
        Memory
    }

    /// <summary>Where a save goes: a file in Application.persistentDataPath (the default), a PlayerPrefs key, or memory.</summary>
    public SaveLocation saveLocation = SaveLocation.File;
}

/// <summary>The bytes a writer wrote or a reader was built from.</summary>
public class ES2Stream
{
    private readonly MemoryStream m_stream;

    internal ES2Stream(MemoryStream _stream)
    {
        m_stream = _stream;
    }

    public byte[] ReadAllBytes()
    {
        return m_stream.ToArray();
    }
}

/// <summary>Whole saves by name: checked, deleted, stored as raw bytes.</summary>
public static class ES2
{
    /// <summary>Saves with the Memory location, by name; they last until the engine resets.</summary>
    private static readonly Dictionary<string, byte[]> s_memory = new Dictionary<string, byte[]>();

    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void HookEngine()
    {
        Engine.Resetting += s_memory.Clear;
    }

    public static bool Exists(string _path)
    {
        return Exists(_path, new ES2Settings());
    }

    public static bool Exists(string _path, ES2Settings _settings)
    {
        switch (_settings.saveLocation)
        {
            case ES2Settings.SaveLocation.Memory:
                return s_memory.ContainsKey(_path);
            case ES2Settings.SaveLocation.PlayerPrefs:
                return PlayerPrefs.HasKey(_path);
            default:
                return File.Exists(FilePath(_path));
        }
    }

    public static void Delete(string _path, ES2Settings _settings)
    {
        switch (_settings.saveLocation)
        {
            case ES2Settings.SaveLocation.Memory:
                s_memory.Remove(_path);
                break;
            case ES2Settings.SaveLocation.PlayerPrefs:
                PlayerPrefs.DeleteKey(_path);
                PlayerPrefs.Save();
                break;
            default:
                File.Delete(FilePath(_path));
                break;
        }
    }

    /// <summary>Stores the bytes as the whole save, replacing what was there.</summary>
    public static void SaveRaw(byte[] _bytes, string _path, ES2Settings _settings)
    {
        switch (_settings.saveLocation)
        {
            case ES2Settings.SaveLocation.Memory:
                s_memory[_path] = (byte[])_bytes.Clone();
                break;
            case ES2Settings.SaveLocation.PlayerPrefs:
                PlayerPrefs.SetString(_path, Convert.ToBase64String(_bytes));
                PlayerPrefs.Save();
                break;
            default:
                string file = FilePath(_path);
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllBytes(file, _bytes);
                break;
        }
    }

    /// <summary>The stored bytes of a save; throws FileNotFoundException when there is none.</summary>
    internal static byte[] LoadRaw(string _path, ES2Settings _settings)
    {
        if (!Exists(_path, _settings))
        {
            throw new FileNotFoundException("ES2: no save named " + _path + " in " + _settings.saveLocation, _path);
        }
        switch (_settings.saveLocation)
        {
            case ES2Settings.SaveLocation.Memory:
                return (byte[])s_memory[_path].Clone();
            case ES2Settings.SaveLocation.PlayerPrefs:
                return Convert.FromBase64String(PlayerPrefs.GetString(_path));
            default:
                return File.ReadAllBytes(FilePath(_path));
        }
    }

    private static string FilePath(string _path)
    {
        return Path.Combine(Application.persistentDataPath, _path);
    }
}

/// <summary>
/// The binary format: for each value its tag, a type code and the value; a set has the code of its elements,
/// their count and each element.
/// </summary>
internal static class ES2Format
{
    internal const byte INT = 1;
    internal const byte LONG = 2;
    internal const byte FLOAT = 3;
    internal const byte DOUBLE = 4;
    internal const byte BOOL = 5;
    internal const byte STRING = 6;
    internal const byte SET = 100;

    internal static byte CodeOf(Type _type)
    {
        if (_type == typeof(int)) return INT;
        if (_type == typeof(long)) return LONG;
        if (_type == typeof(float)) return FLOAT;
        if (_type == typeof(double)) return DOUBLE;
        if (_type == typeof(bool)) return BOOL;
        if (_type == typeof(string)) return STRING;
        throw new NotSupportedException("ES2: cannot save values of type " + _type);
    }

    internal static void WriteValue(BinaryWriter _writer, byte _code, object _value)
    {
        switch (_code)
        {
            case INT: _writer.Write((int)_value); break;
            case LONG: _writer.Write((long)_value); break;
            case FLOAT: _writer.Write((float)_value); break;
            case DOUBLE: _writer.Write((double)_value); break;
            case BOOL: _writer.Write((bool)_value); break;
            default: _writer.Write((string)_value); break;
        }
    }

    internal static object ReadValue(BinaryReader _reader, byte _code)
    {
        switch (_code)
        {
            case INT: return _reader.ReadInt32();
            case LONG: return _reader.ReadInt64();
            case FLOAT: return _reader.ReadSingle();
            case DOUBLE: return _reader.ReadDouble();
            case BOOL: return _reader.ReadBoolean();
            case STRING: return _reader.ReadString();
            default: throw new InvalidDataException("ES2: unknown type code " + _code);
        }
    }
}

public class ES2Writer : IDisposable
{
    private readonly string m_path;
    private readonly ES2Settings m_settings;
    private readonly BinaryWriter m_writer;

    /// <summary>What this writer has written so far.</summary>
    public ES2Stream stream { get; }

    private ES2Writer(string _path, ES2Settings _settings)
    {
        m_path = _path;
        m_settings = _settings;
        MemoryStream memory = new MemoryStream();
        m_writer = new BinaryWriter(memory);
        stream = new ES2Stream(memory);
    }

    public static ES2Writer Create(string _path, ES2Settings _settings)
    {
        return new ES2Writer(_path, _settings);
    }

    public void Write<T>(T _param, string _tag)
    {
        byte code = ES2Format.CodeOf(typeof(T));
        m_writer.Write(_tag);
        m_writer.Write(code);
        ES2Format.WriteValue(m_writer, code, _param);
        m_writer.Flush();
    }

    public void Write<T>(HashSet<T> _param, string _tag)
    {
        byte code = ES2Format.CodeOf(typeof(T));
        m_writer.Write(_tag);
        m_writer.Write(ES2Format.SET);
        m_writer.Write(code);
        m_writer.Write(_param.Count);
        foreach (T item in _param)
        {
            ES2Format.WriteValue(m_writer, code, item);
        }
        m_writer.Flush();
    }

    /// <summary>Stores what was written as the whole save, replacing the one of that name.</summary>
    public void Save()
    {
        ES2.SaveRaw(stream.ReadAllBytes(), m_path, m_settings);
    }

    public void Dispose()
    {
        m_writer.Dispose();
    }
}

public class ES2Reader : IDisposable
{
    /// <summary>Tag -> value; a set is kept as the list of its elements.</summary>
    private readonly Dictionary<string, object> m_values = new Dictionary<string, object>();

    /// <summary>The bytes this reader was built from.</summary>
    public ES2Stream stream { get; }

    private ES2Reader(byte[] _bytes)
    {
        stream = new ES2Stream(new MemoryStream(_bytes, false));
        using (BinaryReader reader = new BinaryReader(new MemoryStream(_bytes, false)))
        {
            while (reader.BaseStream.Position < reader.BaseStream.Length)
            {
                string tag = reader.ReadString();
                byte code = reader.ReadByte();
                if (code != ES2Format.SET)
                {
                    m_values[tag] = ES2Format.ReadValue(reader, code);
                    continue;
                }
                byte itemCode = reader.ReadByte();
                int count = reader.ReadInt32();
                List<object> items = new List<object>();
                for (int i = 0; i < count; i++)
                {
                    items.Add(ES2Format.ReadValue(reader, itemCode));
                }
                m_values[tag] = items;
            }
        }
    }

    /// <summary>Reads the named save; throws FileNotFoundException when there is none.</summary>
    public static ES2Reader Create(string _path, ES2Settings _settings)
    {
        return new ES2Reader(ES2.LoadRaw(_path, _settings));
    }

    /// <summary>Reads bytes a writer wrote (e.g. a save from the cloud).</summary>
    public static ES2Reader Create(byte[] _bytes, ES2Settings _settings)
    {
        return new ES2Reader(_bytes);
    }

    public bool TagExists(string _tag)
    {
        return m_values.ContainsKey(_tag);
    }

    /// <summary>The tagged value; throws when the tag is missing or holds another type.</summary>
    public T Read<T>(string _tag)
    {
        return (T)Find(_tag);
    }

    public HashSet<T> ReadHashSet<T>(string _tag)
    {
        HashSet<T> set = new HashSet<T>();
        foreach (object item in (List<object>)Find(_tag))
        {
            set.Add((T)item);
        }
        return set;
    }

    public void Dispose()
    {
        m_values.Clear();
    }

    private object Find(string _tag)
    {
        if (!m_values.TryGetValue(_tag, out object value))
        {
            throw new KeyNotFoundException("ES2: tag " + _tag + " not found");
        }
        return value;
    }
}
