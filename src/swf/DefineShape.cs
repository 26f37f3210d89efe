/*
 * Parses the start of a shape tag far enough to collect its fill styles, so IsReferred can tell
 * whether the shape uses a given bitmap id. DefineShape.Read skips the bounds; for DefineShape4 it
 * also skips the edge bounds and a flag byte. It then reads the fill style array, and
 * FillStyle.Read consumes each style's bytes according to its type and the shape tag version.
 */
using System.Collections.Generic;

namespace swf
{
    public class FillStyle
    {
        public enum Type
        {
            Solid = 0x00,
            /// <summary>
            /// GradientMask and BitmapMask share values with LinearGradient and RepeatingBitmap.
            /// 0x40 is a bit that all four bitmap types have and no other listed type has.
            /// </summary>
            LinearGradient = 0x10, GradientMask = 0x10,
            RadialGradient = 0x12,
            FocalRadialGradient = 0x13,
            RepeatingBitmap = 0x40, BitmapMask = 0x40,
            ClippedBitmap = 0x41,
            NonSmoothedRepeatingBitmap = 0x42,
            NonSmoothedClippedBitmap = 0x43,
        };

        public Type m_Type;
        /// <summary>
        /// Set only for bitmap fills; IsReferred checks the type bit first, so other styles'
        /// default of 0 is never compared.
        /// </summary>
        public int m_BitmapId;

        public void Read(Tag.TagType type, SwfReader reader)
        {
            m_Type = (Type)reader.ReadUI8();

            if (m_Type == Type.Solid)
            {
                // Colours are RGB in DefineShape and DefineShape2 and RGBA in later shape tags.
                if (type == Tag.TagType.DefineShape || type == Tag.TagType.DefineShape2)
                {
                    reader.ReadRGB();
                }
                else
                {
                    reader.ReadRGBA();
                }
            }
            else if (m_Type == Type.LinearGradient || m_Type == Type.RadialGradient || m_Type == Type.FocalRadialGradient)
            {
                reader.ReadMATRIX();

                // Only the low 4 bits hold the gradient record count; each record is a ratio byte
                // plus a colour.
                int gradientCount = reader.ReadUI8() & 0x0f;
                for (int i = 0; i < gradientCount; i++)
                {
                    reader.ReadUI8();
                    if (type == Tag.TagType.DefineShape || type == Tag.TagType.DefineShape2)
                    {
                        reader.ReadRGB();
                    }
                    else
                    {
                        reader.ReadRGBA();
                    }
                }

                if (m_Type == Type.FocalRadialGradient)
                {
                    // Focal gradients end with a 16-bit focal point value.
                    reader.ReadSI16();
                }
            }
            else if (m_Type == Type.RepeatingBitmap || m_Type == Type.ClippedBitmap || m_Type == Type.NonSmoothedRepeatingBitmap || m_Type == Type.NonSmoothedClippedBitmap)
            {
                m_BitmapId = reader.ReadUI16();
                reader.ReadMATRIX();
            }
        }

    } // End of class FillStyle

    public class DefineShape : Definition
    {
        private List<FillStyle> m_FillStyles = new List<FillStyle>();

        public DefineShape()
        {
        }

        public override void Read(RecordHeader header, SwfReader reader, File file)
        {
            base.Read(header, reader, file);

            reader.ReadRECT();
            if (m_Type == TagType.DefineShape4)
            {
                reader.ReadRECT();
                // Six reserved bits plus two flags make one byte, leaving the bit buffer empty for
                // the byte reads that follow.
                reader.ReadUB(6);
                reader.ReadUB(1);   // UsesFillWindingRule
                reader.ReadUB(1);   // UsesNonScalingStrokes
            }

            // Line styles and shape records are left unread; the tag loop reseeks past the tag's
            // end.
            ReadFillStyleArray(m_FillStyles, reader);
        }

        private void ReadFillStyleArray(List<FillStyle> fillStyles, SwfReader reader)
        {
            int fillStyleCount = reader.ReadUI8();
            // 0xff means a 16-bit count follows, but only from DefineShape2 on; in DefineShape it
            // is a count of 255.
            if (fillStyleCount == 0xff)
            {
                if (m_Type == TagType.DefineShape2 || m_Type == TagType.DefineShape3 || m_Type == TagType.DefineShape4)
                {
                    fillStyleCount = reader.ReadUI16();
                }
            }
            for (int i = 0; i < fillStyleCount; i++)
            {
                FillStyle fillStyle = new FillStyle();
                fillStyle.Read(m_Type, reader);
                fillStyles.Add(fillStyle);
            }
        }

        public override bool IsReferred(int id, out int frame, out string instance)
        {
            // Calling the base assigns the out parameters.
            base.IsReferred(id, out frame, out instance);

            foreach (FillStyle fillStyle in m_FillStyles)
            {
                if ((fillStyle.m_Type & FillStyle.Type.BitmapMask) != 0 && fillStyle.m_BitmapId == id)
                {
                    return true;
                }
            }

            return false;
        }
    } // End of class DefineShape
} // End of namespace swf
