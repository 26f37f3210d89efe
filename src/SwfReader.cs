/*
 * Reads SWF primitive values from a stream. Byte-aligned integers, floats and NUL-terminated
 * strings go straight to a BinaryReader, which reads little-endian. ReadUB and ReadSB pull bit
 * fields from a one-byte buffer, most significant bit first. Byte reads never touch that buffer,
 * so bits left over from a partial bit read stay there until initBits clears them. ReadRECT,
 * ReadMATRIX and ReadCXFORMWITHALPHA clear it before and after their bit fields, so each starts on
 * a fresh byte and leaves the stream byte-aligned.
 */
using System;
using System.IO;

public class SwfReader
{
    private BinaryReader m_BinaryReader;
    /// <summary>
    /// Number of bits of m_BitBuf not yet consumed, from 0 to 8; 0 means the next ReadUB loads a
    /// new byte.
    /// </summary>
    private uint m_BitPos;
    /// <summary>
    /// Holds the unconsumed low m_BitPos bits of the current byte; bits already consumed are masked
    /// to zero.
    /// </summary>
    private uint m_BitBuf;


    public SwfReader(Stream input)
    {
        m_BinaryReader = new BinaryReader(input);
    }

    public Stream BaseStream
    {
        get { return m_BinaryReader.BaseStream; }
        // Swapping the stream also clears the bit buffer, so no bits from the old stream carry
        // over into the new one.
        set { m_BinaryReader = new BinaryReader(value); initBits(); }
    }

    /// <summary>
    /// Takes the buffered bits as the high part of the result and loads more bytes as needed. From
    /// a cleared buffer, ReadUB(5) on byte 0b10110011 loads it, returns 0b10110 = 22 and keeps
    /// 0b011 with m_BitPos 3. Reading zero bits returns 0 without touching the stream.
    /// </summary>
    public uint ReadUB(uint nBits)
    {
        uint v = 0;
        do
        {
            int shift = (int)(nBits - m_BitPos);
            if (shift > 0)
            { // Consume the entire buffer
                v |= m_BitBuf << shift;
                nBits -= m_BitPos;

                // Get the next byte from the input stream
                m_BitBuf = m_BinaryReader.ReadByte();
                m_BitPos = 8;
            }
            else
            { // Consume a portion of the buffer
                v |= m_BitBuf >> -shift;
                m_BitPos -= nBits;
                m_BitBuf &= (0xffu >> (8 - (int)m_BitPos));  // mask off the consumed bits
                return v;
            }
        } while (true);
    }

    /// <summary>
    /// Sign-extends from the top of the nBits field: ReadSB(5) on 0b10110 (22) ORs in -1 &lt;&lt; 5
    /// and gives -10.
    /// </summary>
    public int ReadSB(uint nBits)
    {
        int r = (int)ReadUB(nBits);
        if ((r & (1 << ((int)nBits - 1))) != 0) // if high bit is set
            r |= -1 << (int)nBits;  // sign extend
        return r;
    }

    public byte ReadUI8()
    {
        return m_BinaryReader.ReadByte();
    }

    public ushort ReadUI16()
    {
        return m_BinaryReader.ReadUInt16();
    }

    public uint ReadUI32()
    {
        return m_BinaryReader.ReadUInt32();
    }

    public sbyte ReadSI8()
    {
        return m_BinaryReader.ReadSByte();
    }

    public short ReadSI16()
    {
        return m_BinaryReader.ReadInt16();
    }

    public int ReadSI32()
    {
        return m_BinaryReader.ReadInt32();
    }

    public float ReadFLOAT()
    {
        return m_BinaryReader.ReadSingle();
    }

    /// <summary>
    /// Reads chars in the BinaryReader's encoding until a NUL, which is consumed but not added; if
    /// the first char is NUL the result is empty.
    /// </summary>
    public string ReadSTRING()
    {
        string str = System.String.Empty;
        char c = m_BinaryReader.ReadChar();
        while (c != 0)
        {
            str += c;
            c = m_BinaryReader.ReadChar();
        }
        return str;
    }

    /// <summary>
    /// The 5-bit field gives the width b of each of the four signed coordinates, so a RECT spans 5
    /// + 4 × b bits; the trailing initBits drops the unused bits of its last byte.
    /// </summary>
    public swfRECT ReadRECT()
    {
        initBits();

        swfRECT r;
        uint b = ReadUB(5);
        r.Xmin = ReadSB(b);
        r.Xmax = ReadSB(b);
        r.Ymin = ReadSB(b);
        r.Ymax = ReadSB(b);

        initBits();

        return r;
    }

    public swfRGB ReadRGB()
    {
        swfRGB s;
        s.red = ReadUI8();
        s.green = ReadUI8();
        s.blue = ReadUI8();
        return s;
    }

    public swfRGBA ReadRGBA()
    {
        swfRGBA s;
        s.red = ReadUI8();
        s.green = ReadUI8();
        s.blue = ReadUI8();
        s.alpha = ReadUI8();
        return s;
    }

    public swfMATRIX ReadMATRIX()
    {
        initBits();

        swfMATRIX m;

        uint b;
        if (ReadUB(1) != 0)
        {   // HasScale
            b = ReadUB(5);
            m.scaleX = ReadSB(b);
            m.scaleY = ReadSB(b);
        }
        else
        {
            // Without a scale part, both scales default to 0x00010000, which is 1.0 in 16.16 fixed
            // point.
            m.scaleX = m.scaleY = 0x00010000;
        }
        if (ReadUB(1) != 0)
        {   // HasRotate
            b = ReadUB(5);
            m.rotateSkew0 = ReadSB(b);
            m.rotateSkew1 = ReadSB(b);
        }
        else
        {
            m.rotateSkew0 = m.rotateSkew1 = 0;
        }
        // The translate pair is always present; a width of 0 makes both values 0.
        b = ReadUB(5);
        m.translateX = ReadSB(b);
        m.translateY = ReadSB(b);

        initBits();

        return m;
    }

    public swfCXFORMWITHALPHA ReadCXFORMWITHALPHA()
    {
        initBits();

        swfCXFORMWITHALPHA c;

        // The first bit read lands in 0x02 and flags add terms, the second lands in 0x01 and flags
        // multiply terms; both share the 4-bit width that follows.
        uint hasTerms = ReadUB(2);
        uint nBits = ReadUB(4);
        if ((hasTerms & 0x01) != 0)
        {
            c.rm = (short)ReadSB(nBits);
            c.gm = (short)ReadSB(nBits);
            c.bm = (short)ReadSB(nBits);
            c.am = (short)ReadSB(nBits);
        }
        else
        {
            // Missing multiply terms default to 0x0100, which is 1.0 in 8.8 fixed point, and
            // missing add terms default to 0, so colours pass through unchanged.
            c.am = c.bm = c.gm = c.rm = 0x0100;
        }
        if ((hasTerms & 0x02) != 0)
        {
            c.ra = (short)ReadSB(nBits);
            c.ga = (short)ReadSB(nBits);
            c.ba = (short)ReadSB(nBits);
            c.aa = (short)ReadSB(nBits);
        }
        else
        {
            c.aa = c.ba = c.ga = c.ra = 0x00;
        }

        initBits();

        return c;
    }

    void initBits()
    {
        m_BitPos = 0;
        m_BitBuf = 0;
    }

} // End of class SwfReader
