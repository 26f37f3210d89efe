/*
 * Loads one SWF file as the root sprite. Read checks the header and inflates CWS files into
 * memory. It then reads the stage size, frame rate and frame count, followed by the top-level
 * tags, using DefineSprite's reseeking loop. While being read, tags register symbol classes,
 * exports and imports on the file. An optional " Report.txt" beside the SWF supplies bitmap names
 * that DefineBits looks up by index. Read reports progress 0–100 and GenRtfParagraph 100–200 on
 * the same worker.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace swf
{
    public class File : DefineSprite
    {
        public string m_FilePath;
        public string m_FileRelativePath;
        public swfRECT m_FrameSize;
        public ushort m_FrameRate;
        public SymbolClass m_SymbolClass;
        public ExportAssets m_ExportAssets;
        public Dictionary<int, Definition> m_Dictionary = new Dictionary<int, Definition>();
        public Dictionary<string, ImportAssets> m_ImportAssets = new Dictionary<string, ImportAssets>();

        /// <summary>
        /// Names from the report's bitmap section, in file order; DefineBits uses its index into
        /// this list.
        /// </summary>
        public List<string> m_Report = new List<string>();

        public File(string filePath, string rootDir)
        {
            m_FilePath = filePath;

            // The trailing backslash makes the root a directory URI, so root C:\a and file
            // C:\a\b\c.swf give "b/c.swf", URI-escaped.
            Uri rootUri = new Uri(rootDir + '\\');
            Uri fileUri = new Uri(filePath);
            m_FileRelativePath = rootUri.MakeRelativeUri(fileUri).ToString();
        }

        public void Read()
        {
            Read(null);
        }

        private void LoadReport(string filePath)
        {
            // Every ".swf" in the path is replaced, so x.swf maps to "x Report.txt".
            string reportPath = filePath.Replace(".swf", " Report.txt");
            if (System.IO.File.Exists(reportPath))
            {
                StreamReader sr = new StreamReader(reportPath);
                string text;
                bool found = false;

                while ((text = sr.ReadLine()) != null)
                {
                    // A line starting with "Bitmap" opens the section, and the line after it is
                    // skipped. Each later line adds its first space-separated word until a line
                    // starting with "------".
                    if (text.StartsWith("Bitmap"))
                    {
                        text = sr.ReadLine();
                        found = true;
                    }
                    else if (found)
                    {
                        if (text.StartsWith("------"))
                        {
                            break;
                        }
                        else
                        {
                            string[] words = text.Split(' ');
                            m_Report.Add(words[0]);
                        }
                    }
                }
                sr.Close();
            }
        }

        public void Read(BackgroundWorker worker)
        {
            Tag.RegisterTagReader();

            // Open xxx Report.txt if it's exist
            LoadReport(m_FilePath);

            // Compressed SWF File
            FileStream fs = new FileStream(m_FilePath, FileMode.Open, FileAccess.Read);
            SwfReader reader = new SwfReader(fs);

            byte[] signature = new byte[3];
            signature[0] = reader.ReadUI8();
            signature[1] = reader.ReadUI8();
            signature[2] = reader.ReadUI8();
            // Accepts "FWS" for uncompressed and "CWS" for zlib-compressed files; any other
            // signature returns with no tags.
            if ((signature[0] != 'F' && signature[0] != 'C') || signature[1] != 'W' || signature[2] != 'S')
            {
                fs.Close();
                return;
            }
            // Skips the version byte; the length that follows counts the whole uncompressed file,
            // including this 8-byte header.
            reader.ReadUI8();
            uint fileLength = reader.ReadUI32();
            if (fileLength < 8)
            {
                fs.Close();
                return;
            }

            if (signature[0] == 'C')
            {
                // Everything after the 8-byte header is the zlib stream, and its 2-byte header is
                // skipped for DeflateStream.
                byte[] fileData = new byte[fs.Length - 8];
                fs.Read(fileData, 0, fileData.Length);

                MemoryStream ms = new MemoryStream(fileData);
                ms.ReadByte();
                ms.ReadByte();
                DeflateStream dfs = new DeflateStream(ms, CompressionMode.Decompress);

                MemoryStream uncompressedMs = new MemoryStream();
                byte[] buffer = new byte[81920];
                long remaining = fileLength - 8;
                int count;
                // Inflates at most fileLength - 8 bytes, in chunks of 81920, and stops early at
                // the end of the compressed data.
                while (remaining > 0 && (count = dfs.Read(buffer, 0, (int)Math.Min(buffer.Length, remaining))) > 0)
                {
                    uncompressedMs.Write(buffer, 0, count);
                    remaining -= count;
                }
                uncompressedMs.Position = 0;
                // The setter also clears the bit buffer; from here on, positions are within the
                // inflated body rather than the file.
                reader.BaseStream = uncompressedMs;
            }

            m_FrameSize = reader.ReadRECT();
            // The frame rate is kept as the raw 16-bit value.
            m_FrameRate = reader.ReadUI16();
            m_FrameCount = reader.ReadUI16();

            RecordHeader tagHeader = new RecordHeader();
            do
            {
                tagHeader.Read(reader);
                long pos = reader.BaseStream.Position;

                if (Tag.m_TagReaders.ContainsKey(tagHeader.m_Type))
                {
                    Tag tag = System.Activator.CreateInstance(Tag.m_TagReaders[tagHeader.m_Type]) as Tag;
                    tag.Read(tagHeader, reader, this);
                    m_Tags.Add(tag);
                }

                reader.BaseStream.Position = pos + tagHeader.m_Length;

                if (worker != null)
                {
                    // Progress is the position as a percentage of the current stream, which is the
                    // inflated body for CWS files.
                    worker.ReportProgress((int)(reader.BaseStream.Position * 100 / reader.BaseStream.Length), this);
                }
            } while (tagHeader.m_Type != Tag.TagType.End);
            fs.Close();
        }

        public override void PostProcess(List<File> swfFiles)
        {
            foreach (Tag tag in m_Tags)
            {
                tag.PostProcess(swfFiles);
            }
        }

        public void GenRtfParagraph(BackgroundWorker worker)
        {
            int i = 1;
            int bitmapCount = 0;
            // Generates every definition's RTF and counts exact DefineBits instances for the
            // summary.
            foreach (Definition definition in m_Dictionary.Values)
            {
                definition.GenRtfParagraph();
                if (definition.GetType() == typeof(DefineBits))
                {
                    ++bitmapCount;
                }

                if (worker != null)
                {
                    // Adding 100 continues after Read's 0–100 range: 4 definitions report 125,
                    // 150, 175 and 200. With none, the loop body never runs, so there is no
                    // division by zero.
                    worker.ReportProgress(100 + i * 100 / m_Dictionary.Values.Count, this);
                }

                ++i;
            }

            StringBuilder str = new StringBuilder();

            str.Append(@"\cf0\b Bitmap Count:\b0\cf1 ");
            str.Append(bitmapCount);
            str.Append(@"\par\par ");

            // A .fla with the same base name beside the SWF is linked as a file URI.
            string fla = System.IO.Path.ChangeExtension(m_FilePath, "fla");
            if (System.IO.File.Exists(fla))
            {
                str.Append(@"\cf0\b Open fla \b0 ");
                str.Append(new Uri(fla).ToString());
                str.Append(@"\par ");
            }

            m_RtfParagraph = str.ToString();
        }

        /// <summary>
        /// 返回文件路径
        /// </summary>
        public override string DisplayName
        {
            get { return m_FileRelativePath; }
        }

    } // End of class File
} // End of namespace swf
