/*
 * Reads an import tag: the source URL, two skipped single-byte fields, then id-to-name pairs,
 * where a repeated id keeps its last name. It registers itself under its URL on the file, so a
 * later tag with the same URL replaces it.
 */
using System.Collections.Generic;

namespace swf
{
    public class ImportAssets : Tag
    {
        public string m_URL;
        public Dictionary<int, string> m_Names = new Dictionary<int, string>();

        public ImportAssets()
        {
        }

        public override void Read(RecordHeader header, SwfReader reader, File file)
        {
            base.Read(header, reader, file);

            m_URL = reader.ReadSTRING();
            reader.ReadUI8();
            reader.ReadUI8();

            int count = reader.ReadUI16();
            for (uint i = 0; i < count; ++i)
            {
                int tag = reader.ReadUI16();
                string name = reader.ReadSTRING();
                m_Names[tag] = name;
            }

            file.m_ImportAssets[m_URL] = this;
        }

    } // End of class ImportAssets
} // End of namespace swf
