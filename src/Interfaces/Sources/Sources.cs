/*
 * Describes where a schema comes from: a live connection given as a script runner, or a script
 * file. SourceInfoCollection gathers these descriptions and gives each a slot number. It also
 * remembers which entry is the source and which the target of a comparison, and exposes their slot
 * numbers.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Quest.Shared.Data;

namespace Quest.Schema.Common.Interfaces.Sources
{
    public enum SourceInfoTypes
    {
        Connection,
        Script
    }

    /// <summary>
    /// Each constructor sets only its own field, so Conn is null for a script source and FileName
    /// is null for a connection source.
    /// </summary>
    public sealed class SourceInfo
    {
        readonly SourceInfoTypes m_type;

        readonly IScriptRunner m_conn;

        readonly string m_fileName;

        /// <summary>
        /// Stays null until set, which SourceInfoCollection.Add does for entries that have none.
        /// </summary>
        int? m_slotNumber;

        public SourceInfo(IScriptRunner conn)
        {
            m_type = SourceInfoTypes.Connection;
            m_conn = conn;
        }

        public SourceInfo(string fileName)
        {
            m_type = SourceInfoTypes.Script;
            m_fileName = fileName;
        }

        public SourceInfoTypes Type
        {
            get { return m_type; }
        }

        public IScriptRunner Conn
        {
            get { return m_conn; }
        }

        public string FileName
        {
            get { return m_fileName; }
        }

        public int? SlotNumber
        {
            get { return m_slotNumber; }
        }

        public void SetSlotNumber(int slotNumber)
        {
            m_slotNumber = slotNumber;
        }

        public SourceInfo Clone()
        {
            // Shallow copy: the runner is shared, and the slot number is copied, so setting a slot
            // on the clone leaves the original unchanged.
            return (SourceInfo)MemberwiseClone();
        }
    }

    public sealed class SourceInfoCollection : IEnumerable<SourceInfo>
    {
        readonly List<SourceInfo> m_sources = new List<SourceInfo>();

        SourceInfo m_source;

        SourceInfo m_target;

        public SourceInfo Source
        {
            get { return m_source; }
        }

        public SourceInfo Target
        {
            get { return m_target; }
        }

        public int? SourceSlotNumber
        {
            // Null when no source has been set.
            get { return ReferenceEquals(m_source, null) ? null : m_source.SlotNumber; }
        }

        public int? TargetSlotNumber
        {
            get { return ReferenceEquals(m_target, null) ? null : m_target.SlotNumber; }
        }

        public int NextSlotNumber
        {
            // One above the largest slot in use, or 1 for an empty list. With slots 1 and 4
            // present it gives 5, so gaps are not reused. Every listed entry has a slot, because
            // Add assigns one before adding.
            get { return m_sources.Select(s => s.SlotNumber.Value).DefaultIfEmpty(0).Max() + 1; }
        }

        public void Add(SourceInfo source)
        {
            // A slot set beforehand is kept even when another entry already has it. Two entries
            // both preset to 1 stay at 1, and the next free slot is 2.
            if (!source.SlotNumber.HasValue)
            {
                source.SetSlotNumber(NextSlotNumber);
            }
            m_sources.Add(source);
        }

        public void AddSource(SourceInfo source)
        {
            // Calling this again replaces Source, but the earlier entry stays in the enumeration.
            Add(source);
            m_source = source;
        }

        public void AddTarget(SourceInfo target)
        {
            Add(target);
            m_target = target;
        }

        public IEnumerator<SourceInfo> GetEnumerator()
        {
            return m_sources.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
