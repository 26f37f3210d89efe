/*
 * Reads the tag's id-to-name pairs into m_Names, where a repeated id keeps its last name. It
 * registers itself on the file, so a later ExportAssets tag replaces an earlier one.
 */
using System.Collections.Generic;

namespace swf
{
    public class ExportAssets : Tag
    {
        public Dictionary<int, string> m_Names = new Dictionary<int, string>();

        public ExportAssets()
        {
        }

        public override void Read(RecordHeader header, SwfReader reader, File file)
        {
            base.Read(header, reader, file);

            uint nameCount = reader.ReadUI16();
            for (uint i = 0; i < nameCount; ++i)
            {
                int tag = reader.ReadUI16();
                string name = reader.ReadSTRING();
                m_Names[tag] = name;
            }

            file.m_ExportAssets = this;
        }

    } // End of class ExportAssets
} // End of namespace swf
