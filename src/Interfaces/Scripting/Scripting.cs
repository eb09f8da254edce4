/*
 * Holds generated script text, converts character offsets into line and column positions, and
 * pairs the text with a lookup from keys of T to offsets in it.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Quest.Schema.Common.Interfaces.Scripting
{
    /// <summary>
    /// GetPointByOffset produces 1-based lines and columns.
    /// </summary>
    public sealed class ScriptPoint
    {
        readonly int m_line;

        readonly int m_column;

        public ScriptPoint(int line, int column)
        {
            m_line = line;
            m_column = column;
        }

        public int Line
        {
            get { return m_line; }
        }

        public int Column
        {
            get { return m_column; }
        }
    }

    public sealed class ScriptLocation
    {
        readonly int m_offset;

        public ScriptLocation(int offset)
        {
            m_offset = offset;
        }

        public int Offset
        {
            get { return m_offset; }
        }
    }

    public sealed class ScriptTextStorage
    {
        readonly string m_text;

        public ScriptTextStorage(string text)
        {
            m_text = text;
        }

        public string Text
        {
            get { return m_text; }
        }

        public ScriptPoint GetPointByOffset(int offset)
        {
            string before = m_text.Substring(0, offset);
            return new ScriptPoint(before.Count(c => c == '\n') + 1, offset - before.LastIndexOf('\n'));
        }

        public void CopyToFile(string path)
        {
            // Creates the file or replaces its contents.
            File.WriteAllText(path, m_text);
        }
    }

    public interface IScriptContainer<T>
    {
        ScriptTextStorage Storage { get; }

        ScriptLocation GetLocation(T key);
    }

    public sealed class ScriptContainer<T> : IScriptContainer<T>
    {
        readonly ScriptTextStorage m_storage;

        /// <summary>
        /// Held by reference, so entries added to the dictionary later are visible to GetLocation.
        /// </summary>
        readonly IDictionary<T, ScriptLocation> m_locations;

        public ScriptContainer(ScriptTextStorage storage, IDictionary<T, ScriptLocation> locations)
        {
            m_storage = storage;
            m_locations = locations;
        }

        public ScriptTextStorage Storage
        {
            get { return m_storage; }
        }

        public ScriptLocation GetLocation(T key)
        {
            // A key without a location throws KeyNotFoundException.
            return m_locations[key];
        }
    }
}
