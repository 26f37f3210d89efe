/*
 * Reads id and class-name pairs into maps in both directions, so a repeated id or name keeps its
 * last partner. It registers itself on the file for DisplayName lookups, so a later SymbolClass
 * tag replaces an earlier one.
 */
using System.Collections.Generic;

namespace swf
{
    public class SymbolClass : Tag
    {
        public Dictionary<int, string> m_TagName = new Dictionary<int, string>();
        public Dictionary<string, int> m_NameTag = new Dictionary<string, int>();

        public SymbolClass()
        {
        }

        public override void Read(RecordHeader header, SwfReader reader, File file)
        {
            base.Read(header, reader, file);

            uint symbolCount = reader.ReadUI16();
            for (uint i = 0; i < symbolCount; ++i)
            {
                int tag = reader.ReadUI16();
                string name = reader.ReadSTRING();

                m_TagName[tag] = name;
                m_NameTag[name] = tag;
            }

            file.m_SymbolClass = this;
        }

    } // End of class SymbolClass
} // End of namespace swf
