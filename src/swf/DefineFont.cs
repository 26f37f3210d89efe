/*
 * Reads a font tag's name. The flag byte is consumed bit by bit and discarded, and a second byte
 * is skipped. A length byte then gives the number of name bytes that follow, and each byte becomes
 * the char with the same code.
 */
namespace swf
{
    public class DefineFont : Definition
    {
        public string m_FontName;

        public DefineFont()
        {
        }

        public override void Read(RecordHeader header, SwfReader reader, File file)
        {
            base.Read(header, reader, file);

            // Eight single bits make exactly one byte, so the bit buffer is empty again before the
            // byte reads.
            reader.ReadUB(1);
            reader.ReadUB(1);
            reader.ReadUB(1);
            reader.ReadUB(1);
            reader.ReadUB(1);
            reader.ReadUB(1);
            reader.ReadUB(1);
            reader.ReadUB(1);

            reader.ReadUI8();

            uint fontNameLength = reader.ReadUI8();
            m_FontName = "";
            for (int i = 0; i < fontNameLength; i++)
            {
                m_FontName += (char)reader.ReadUI8();
            }
        }
    } // End of class DefineFont
} // End of namespace swf
