/*
 * Decodes the SWF bitmap tags into a GDI+ thumbnail and records the bitmap's pixel size. Read
 * chooses a decoder by tag type. JPEG data goes through Image.FromStream; lossless data is
 * inflated from its zlib stream, turned into A, R, G, B bytes by ToArgb and then reordered into
 * GDI+ memory order. For JPEG3/4 an inflated alpha plane is written over the decoded image. Failed
 * bounds checks in the JPEG paths leave m_Thumbnail null; any decoded thumbnail is then shrunk.
 * Read also counts the file's DefineBits tags so DisplayName can pick this bitmap's name from the
 * report lines.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Text;

namespace swf
{
    public class DefineBits : Definition
    {
        private Bitmap m_Thumbnail;
        private int m_Width;
        private int m_Height;
        /// <summary>
        /// Count of DefineBits tags already in the file's top-level list when Read runs. File.Read
        /// adds a tag only after reading it, so this is the tag's zero-based position among them.
        /// </summary>
        private int m_BitsIndex;

        public DefineBits()
        {
        }

        public Bitmap Thumbnail
        {
            get { return m_Thumbnail; }
        }

        /// <summary>
        /// Size of the decoded image, not of the shrunk thumbnail; stays 0 when a bounds check
        /// skips decoding.
        /// </summary>
        public int Width
        {
            get { return m_Width; }
        }

        public int Height
        {
            get { return m_Height; }
        }

        public override string DisplayName
        {
            get
            {
                // Naming prefers the report line at this bitmap's index, then the SymbolClass name
                // for its id, then a label built from the tag type and size.
                if (m_File != null)
                {
                    if (m_BitsIndex < m_File.m_Report.Count)
                    {
                        return m_File.m_Report[m_BitsIndex];
                    }
                    else
                    {
                        if (m_File.m_SymbolClass != null && m_File.m_SymbolClass.m_TagName.ContainsKey(m_ID))
                        {
                            return m_File.m_SymbolClass.m_TagName[m_ID];
                        }
                    }
                }

                switch (m_Type)
                {
                    case TagType.DefineBits:
                    case TagType.DefineBitsJPEG2:
                    case TagType.DefineBitsJPEG3:
                    case TagType.DefineBitsJPEG4:
                        return "JPEG (" + m_Width + ", " + m_Height + ")";
                    case TagType.DefineBitsLossless:
                    case TagType.DefineBitsLossless2:
                        return "Lossless (" + m_Width + ", " + m_Height + ")";
                    default:
                        return base.DisplayName;
                }
            }
        }

        public override void Read(RecordHeader header, SwfReader reader, File file)
        {
            base.Read(header, reader, file);

            switch (m_Type)
            {
                case TagType.DefineBits:
                    {
                        // Plain DefineBits data is not decoded; the tag gets a 10×10 thumbnail
                        // filled with one opaque colour and reports a size of 10×10.
                        m_Width = 10;
                        m_Height = 10;
                        m_Thumbnail = new Bitmap(m_Width, m_Height, PixelFormat.Format32bppArgb);
                        BitmapData data = m_Thumbnail.LockBits(new Rectangle(0, 0, m_Thumbnail.Width, m_Thumbnail.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                        // Bytes go in B, G, R, A order, which is the memory layout of
                        // Format32bppArgb.
                        byte[] bgra = new byte[m_Thumbnail.Width * m_Thumbnail.Height * 4];
                        for (int i = 0; i < bgra.Length; i += 4)
                        {
                            bgra[i + 0] = 0xff;
                            bgra[i + 1] = 0x00;
                            bgra[i + 2] = 0xff;
                            bgra[i + 3] = 0xff;
                        }
                        Marshal.Copy(bgra, 0, data.Scan0, bgra.Length);
                        m_Thumbnail.UnlockBits(data);
                        break;
                    }

                case TagType.DefineBitsJPEG2:
                    {
                        // The JPEG bytes are the tag's length minus its two-byte character id; a
                        // length under 2, or one that overruns the stream, leaves no thumbnail.
                        if (header.m_Length < 2 || header.m_Length - 2 > reader.BaseStream.Length - reader.BaseStream.Position)
                        {
                            break;
                        }
                        byte[] bytes = new byte[header.m_Length - 2];
                        reader.BaseStream.Read(bytes, 0, bytes.Length);
                        MemoryStream jpegStream = new MemoryStream(bytes);
                        Image jpeg = Image.FromStream(jpegStream);
                        m_Width = jpeg.Width;
                        m_Height = jpeg.Height;
                        // Copying into a new Bitmap lets the decoded image be disposed, since an
                        // Image from FromStream depends on its source stream.
                        m_Thumbnail = new Bitmap(jpeg);
                        jpeg.Dispose();
                    }
                    break;

                case TagType.DefineBitsLossless:
                    {
                        // Format 3 is 8-bit colour-mapped, 4 is 15-bit RGB and 5 is 32 bits per
                        // pixel.
                        byte bitmapFormat = reader.ReadUI8();
                        m_Width = reader.ReadUI16();
                        m_Height = reader.ReadUI16();
                        // An unrecognised format leaves dataSize at 0, so nothing is inflated and
                        // the bitmap stays blank.
                        int dataSize = 0;
                        int colorTableSize = 0;
                        switch (bitmapFormat)
                        {
                            case 3:
                                // The table size is stored minus one, so 0 means one entry and 255
                                // means 256.
                                colorTableSize = reader.ReadUI8() + 1;
                                // Table entries are 3 bytes each, and each row of 1-byte indices
                                // is padded to a multiple of 4: width 5 gives 8 bytes per row.
                                dataSize = colorTableSize * 3 + (m_Width + 3) / 4 * 4 * m_Height;
                                break;
                            case 4:
                                // Two bytes per pixel, with rows padded to 4 bytes: width 5 gives
                                // 12 bytes per row.
                                dataSize = (m_Width * 2 + 3) / 4 * 4 * m_Height;
                                break;
                            case 5:
                                dataSize = m_Width * m_Height * 4;
                                break;
                        }

                        // Skips the two-byte zlib header, since DeflateStream reads only the raw
                        // deflate data that follows it.
                        reader.BaseStream.ReadByte();
                        reader.BaseStream.ReadByte();
                        DeflateStream stream = new DeflateStream(reader.BaseStream, CompressionMode.Decompress);
                        byte[] data = new byte[dataSize];
                        // ReadAll stops at the end of the compressed data, so any bytes it could
                        // not fill stay zero.
                        ReadAll(stream, data);
                        data = ToArgb(data, bitmapFormat, colorTableSize, 3);

                        m_Thumbnail = new Bitmap(m_Width, m_Height, PixelFormat.Format32bppArgb);
                        BitmapData bitmapData = m_Thumbnail.LockBits(new Rectangle(0, 0, m_Thumbnail.Width, m_Thumbnail.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                        // Reverses each pixel's four bytes into B, G, R, A. At 4 bytes per pixel
                        // the stride equals width × 4, so one block copy fills the bitmap.
                        for (int i = 0; i < data.Length; i += 4)
                        {
                            byte blue;
                            byte green;
                            byte red;
                            byte alpha;
                            blue = data[i + 3];
                            green = data[i + 2];
                            red = data[i + 1];
                            alpha = 0xff;   // the first byte of a PIX24 is reserved: the pixel is opaque
                            data[i + 0] = blue;
                            data[i + 1] = green;
                            data[i + 2] = red;
                            data[i + 3] = alpha;
                        }
                        Marshal.Copy(data, 0, bitmapData.Scan0, data.Length);
                        m_Thumbnail.UnlockBits(bitmapData);
                        break;
                    }

                case TagType.DefineBitsJPEG3:
                case TagType.DefineBitsJPEG4:
                    {
                        // The offset is the byte count of the JPEG data; the zlib-compressed alpha
                        // plane starts right after it.
                        uint alphaDataOffset = reader.ReadUI32();
                        if (m_Type == TagType.DefineBitsJPEG4)
                        {
                            // JPEG4 has an extra 16-bit field before the image data, which is
                            // skipped.
                            reader.ReadUI16();
                        }

                        // An offset past the tag's length or past the stream's end leaves no
                        // thumbnail.
                        if (alphaDataOffset > header.m_Length || alphaDataOffset > reader.BaseStream.Length - reader.BaseStream.Position)
                        {
                            break;
                        }

                        byte[] jpegData = new byte[alphaDataOffset];
                        reader.BaseStream.Read(jpegData, 0, jpegData.Length);
                        MemoryStream jpegStream = new MemoryStream(jpegData);
                        Image jpeg = Image.FromStream(jpegStream);
                        m_Width = jpeg.Width;
                        m_Height = jpeg.Height;
                        m_Thumbnail = new Bitmap(jpeg);

                        // One alpha byte per pixel, sized from the decoded JPEG.
                        byte[] alphaData = new byte[jpeg.Width * jpeg.Height];
                        jpeg.Dispose();
                        // Skips the two-byte zlib header, as the lossless path does.
                        reader.BaseStream.ReadByte();
                        reader.BaseStream.ReadByte();
                        DeflateStream zlibStream = new DeflateStream(reader.BaseStream, CompressionMode.Decompress);
                        ReadAll(zlibStream, alphaData);

                        // ReadWrite locking allows the pixels to be copied out, byte 3 of each B,
                        // G, R, A group to be replaced with the alpha value, and the pixels to be
                        // copied back.
                        BitmapData data = m_Thumbnail.LockBits(new Rectangle(0, 0, m_Thumbnail.Width, m_Thumbnail.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
                        byte[] bgra = new byte[m_Thumbnail.Width * m_Thumbnail.Height * 4];
                        Marshal.Copy(data.Scan0, bgra, 0, bgra.Length);
                        for (int i = 0; i < m_Thumbnail.Width * m_Thumbnail.Height; i++)
                        {
                            bgra[i * 4 + 3] = alphaData[i];
                        }
                        Marshal.Copy(bgra, 0, data.Scan0, bgra.Length);
                        m_Thumbnail.UnlockBits(data);
                    }
                    break;

                case TagType.DefineBitsLossless2:
                    {
                        byte bitmapFormat = reader.ReadUI8();
                        m_Width = reader.ReadUI16();
                        m_Height = reader.ReadUI16();
                        int dataSize = 0;
                        int colorTableSize = 0;
                        switch (bitmapFormat)
                        {
                            case 3:
                                colorTableSize = reader.ReadUI8() + 1;
                                // Colour table entries here are 4 bytes, RGBA.
                                dataSize = colorTableSize * 4 + (m_Width + 3) / 4 * 4 * m_Height;
                                break;
                            case 4:
                                dataSize = (m_Width * 2 + 3) / 4 * 4 * m_Height;
                                break;
                            case 5:
                                dataSize = m_Width * m_Height * 4;
                                break;
                        }

                        reader.BaseStream.ReadByte();
                        reader.BaseStream.ReadByte();
                        DeflateStream stream = new DeflateStream(reader.BaseStream, CompressionMode.Decompress);
                        byte[] data = new byte[dataSize];
                        ReadAll(stream, data);
                        data = ToArgb(data, bitmapFormat, colorTableSize, 4);

                        // Premultiplied ARGB takes the colour bytes as already multiplied by
                        // alpha.
                        m_Thumbnail = new Bitmap(m_Width, m_Height, PixelFormat.Format32bppPArgb);
                        BitmapData bitmapData = m_Thumbnail.LockBits(new Rectangle(0, 0, m_Thumbnail.Width, m_Thumbnail.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppPArgb);
                        for (int i = 0; i < data.Length; i += 4)
                        {
                            byte blue;
                            byte green;
                            byte red;
                            byte alpha;
                            blue = data[i + 3];
                            green = data[i + 2];
                            red = data[i + 1];
                            // Alpha moves from byte 0 to byte 3 instead of being forced opaque.
                            alpha = data[i + 0];
                            data[i + 0] = blue;
                            data[i + 1] = green;
                            data[i + 2] = red;
                            data[i + 3] = alpha;
                        }
                        Marshal.Copy(data, 0, bitmapData.Scan0, data.Length);
                        m_Thumbnail.UnlockBits(bitmapData);
                    }
                    break;
            }

            m_BitsIndex = 0;
            foreach (Tag tag in file.m_Tags)
            {
                // The exact-type test leaves subclasses of DefineBits uncounted.
                if (tag.GetType() == typeof(DefineBits))
                {
                    ++m_BitsIndex;
                }
            }

            if (m_Thumbnail != null)
            {
                // The scale is min^0.9 / min of the two sides, so larger images shrink more. For
                // 100×50: 50^0.9 ≈ 33.8, the scale is ≈ 0.676 and the thumbnail is 68×34. A
                // 1-pixel side keeps a scale of 1.
                double scale = System.Math.Pow(System.Math.Min(m_Thumbnail.Width, m_Thumbnail.Height), 0.9) / System.Math.Min(m_Thumbnail.Width, m_Thumbnail.Height);
                Bitmap original = m_Thumbnail;
                m_Thumbnail = new Bitmap(m_Thumbnail, new Size((int)System.Math.Round(m_Thumbnail.Width * scale), (int)System.Math.Round(m_Thumbnail.Height * scale)));
                // The full-size bitmap is disposed once the resized copy exists.
                original.Dispose();
            }
        }

        /// <summary>
        /// Fills the buffer, as a stream may give fewer bytes at a time than asked
        /// </summary>
        private static void ReadAll(Stream stream, byte[] buffer)
        {
            int offset = 0;
            int count;
            // Stops when the buffer is full or when Read returns 0 at the end of the stream, so a
            // short stream leaves the tail zero.
            while (offset < buffer.Length && (count = stream.Read(buffer, offset, buffer.Length - offset)) > 0)
            {
                offset += count;
            }
        }

        /// <summary>
        /// Turns the colour-mapped (3) and 15-bit (4) lossless formats into the A, R, G, B bytes of format 5
        /// </summary>
        /// <param name="entrySize">3 for the RGB colour table of DefineBitsLossless, 4 for the RGBA one of DefineBitsLossless2</param>
        private byte[] ToArgb(byte[] data, byte bitmapFormat, int colorTableSize, int entrySize)
        {
            // Format 5 data already has the A, R, G, B layout and is returned as is; data in any
            // other unhandled format is also returned unchanged.
            if (bitmapFormat != 3 && bitmapFormat != 4)
            {
                return data;
            }

            // The output drops the colour table and row padding: 4 bytes per pixel, with rows
            // packed.
            byte[] argb = new byte[m_Width * m_Height * 4];
            for (int y = 0; y < m_Height; ++y)
            {
                for (int x = 0; x < m_Width; ++x)
                {
                    int i = (y * m_Width + x) * 4;
                    if (bitmapFormat == 3)
                    {
                        // The index byte sits after the colour table, in rows padded to 4 bytes.
                        // For width 5 and 2 entries of 3 bytes, pixel (1, 1) is at 6 + 8 + 1 = 15,
                        // and its entry starts at index × entrySize.
                        int entry = data[colorTableSize * entrySize + y * ((m_Width + 3) / 4 * 4) + x] * entrySize;
                        // Only 4-byte RGBA entries carry alpha; 3-byte RGB entries are opaque.
                        argb[i + 0] = (entrySize == 4) ? data[entry + 3] : (byte)0xff;
                        argb[i + 1] = data[entry + 0];
                        argb[i + 2] = data[entry + 1];
                        argb[i + 3] = data[entry + 2];
                    }
                    else
                    {
                        int pixel = y * ((m_Width * 2 + 3) / 4 * 4) + x * 2;
                        // The 16-bit pixel is big-endian: 1 unused bit, then 5 bits each of red,
                        // green and blue.
                        int rgb = data[pixel] << 8 | data[pixel + 1];
                        argb[i + 0] = 0xff;
                        // Scales 5 bits to 8 with v × 255 / 31: 31 gives 255 and 16 gives 131.
                        argb[i + 1] = (byte)((rgb >> 10 & 0x1f) * 255 / 31);
                        argb[i + 2] = (byte)((rgb >> 5 & 0x1f) * 255 / 31);
                        argb[i + 3] = (byte)((rgb & 0x1f) * 255 / 31);
                    }
                }
            }
            return argb;
        }

        public override void GenRtfParagraph()
        {
            StringBuilder str = new StringBuilder();

            // RTF control words: \cf switches colour table entry, \b and \b0 toggle bold, and \par
            // breaks the line.
            str.Append(@"\cf0\b Name:\b0\cf1  ");
            str.Append(DisplayName);
            str.Append(@"\par\par");

            str.Append(@"\cf0\b ID:\b0\cf1  ");
            str.Append(ID);
            str.Append(@"\par\par");

            str.Append(@"\cf0\b Size:\b0\cf1  (");
            str.Append(m_Width);
            str.Append(", ");
            str.Append(m_Height);
            str.Append(@")\par\par");

            str.Append(@"\cf0\b Referers:\b0\par ");
            BuildRefererTree(str, m_File.m_FilePath, new System.Collections.Generic.List<bool>(), 0);
            str.Append(@"\par\par");

            m_RtfParagraph = str.ToString();
        }

    } // End of class DefineBits
} // End of namespace swf
