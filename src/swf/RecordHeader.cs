/*
 * Reads a tag header: the type is the upper 10 bits of a 16-bit value and the length is the low 6,
 * where 63 means a 32-bit length follows.
 */
namespace swf
{
    public class RecordHeader
    {
        public Tag.TagType m_Type;
        public uint m_Length;

        public void Read(SwfReader reader)
        {
            uint tagTypeAndLength = reader.ReadUI16();
            m_Length = (tagTypeAndLength & 0x3F);
            m_Type = (Tag.TagType)(tagTypeAndLength >> 6);
            if (m_Length == 0x3F)
            {
                m_Length = reader.ReadUI32();
            }
        }

    } // End of class RecordHeader
} // End of namespace swf
