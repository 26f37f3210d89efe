/*
 * Reads a placement tag's flag byte, plus a second flag byte for PlaceObject3, then the fields
 * those flags announce, in file order. It keeps the depth, character id, class name and instance
 * name, and reads past the matrix, colour transform, ratio and clip depth. Clip actions and any
 * later PlaceObject3 fields are left to the tag loop's reseek. DefineSprite.IsReferred matches on
 * m_CharacterId and m_ClassName.
 */
namespace swf
{
    public class PlaceObject : Tag
    {
        public uint m_Depth;
        /// <summary>
        /// -1 marks a placement with no character id; read ids run from 0 to 65535, so it never
        /// matches one.
        /// </summary>
        public int m_CharacterId = -1;
        public string m_ClassName;
        public string m_Name;

        public PlaceObject()
        {
        }

        public override void Read(RecordHeader header, SwfReader reader, File file)
        {
            base.Read(header, reader, file);

            bool hasClipActions = (reader.ReadUB(1) != 0);
            bool hasClipDepth = (reader.ReadUB(1) != 0);
            bool hasName = (reader.ReadUB(1) != 0);
            bool hasRatio = (reader.ReadUB(1) != 0);
            bool hasColorTransform = (reader.ReadUB(1) != 0);
            bool hasMatrix = (reader.ReadUB(1) != 0);
            bool hasCharacter = (reader.ReadUB(1) != 0);
            bool move = (reader.ReadUB(1) != 0);

            bool hasClassName = false;

            if (m_Type == TagType.PlaceObject3)
            {
                reader.ReadUB(1);
                reader.ReadUB(1);
                reader.ReadUB(1);
                reader.ReadUB(1);
                // Only the fifth bit of the second flag byte is used; it marks a class name.
                hasClassName = (reader.ReadUB(1) != 0);
                reader.ReadUB(1);
                reader.ReadUB(1);
                reader.ReadUB(1);
            }

            m_Depth = reader.ReadUI16();

            if (hasClassName)
            {
                m_ClassName = reader.ReadSTRING();
            }

            if (hasCharacter)
            {
                m_CharacterId = reader.ReadUI16();
            }

            if (hasMatrix)
            {
                reader.ReadMATRIX();
            }

            if (hasColorTransform)
            {
                reader.ReadCXFORMWITHALPHA();
            }

            if (hasRatio)
            {
                reader.ReadUI16();
            }

            if (hasName)
            {
                m_Name = reader.ReadSTRING();
            }

            if (hasClipDepth)
            {
                reader.ReadUI16();
            }
        }
    } // End of class PlaceObject
} // End of namespace swf
