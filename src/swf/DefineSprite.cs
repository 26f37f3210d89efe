/*
 * Parses a sprite tag's nested tag list and answers where a character id or class name is placed
 * in it. Read skips the frame count and reads tags until an End tag. It creates each known type
 * through Tag.m_TagReaders and reseeks to each tag's declared end, using the same loop File.Read
 * uses for the top level. Nested tags are read with the containing File, so tags that register
 * themselves, such as SymbolClass, register on that file.
 */
using System.Collections.Generic;
using System.IO;

namespace swf
{
    public class DefineSprite : Definition
    {
        public int m_FrameCount;
        public List<Tag> m_Tags = new List<Tag>();

        public DefineSprite()
        {
        }

        /// <summary>
        /// 如果存在SymbolClass中, 则返回ClassName
        /// </summary>
        public override string DisplayName
        {
            get
            {
                if (m_File != null && m_File.m_SymbolClass != null && m_File.m_SymbolClass.m_TagName.ContainsKey(m_ID))
                {
                    string name = m_File.m_SymbolClass.m_TagName[m_ID];
                    string head = System.IO.Path.GetFileNameWithoutExtension(m_File.m_FilePath);
                    // Strips the "<swf name>_fla." prefix and any text from the last underscore
                    // on: in Hero.swf, "Hero_fla.Run_12" becomes "Run".
                    if (name.StartsWith(head + "_fla."))
                    {
                        name = name.Substring((head + "_fla.").Length);
                        int underscore = name.LastIndexOf('_');
                        if (underscore >= 0)
                        {
                            name = name.Substring(0, underscore);
                        }
                    }
                    return name;
                }
                else
                {
                    return base.DisplayName;
                }
            }
        }

        public override void Read(RecordHeader header, SwfReader reader, File file)
        {
            base.Read(header, reader, file);

            // The sprite's frame count is skipped, so m_FrameCount keeps its default here.
            reader.ReadUI16();

            RecordHeader tagHeader = new RecordHeader();
            do
            {
                tagHeader.Read(reader);
                long pos = reader.BaseStream.Position;

                if (Tag.m_TagReaders.ContainsKey(tagHeader.m_Type))
                {
                    // Activator needs the parameterless constructor each tag class declares; types
                    // with no registered reader are skipped by the reseek.
                    Tag tag = System.Activator.CreateInstance(Tag.m_TagReaders[tagHeader.m_Type]) as Tag;
                    tag.Read(tagHeader, reader, file);
                    m_Tags.Add(tag);
                }

                // Reseeking to the declared end means a tag reader need not consume its tag
                // exactly.
                reader.BaseStream.Position = pos + tagHeader.m_Length;
            } while (tagHeader.m_Type != Tag.TagType.End);
        }

        public override bool IsReferred(int id, out int frame, out string instance)
        {
            base.IsReferred(id, out frame, out instance);

            // Frames count from 1 and advance on each ShowFrame before the first match, while
            // every ShowFrame adds to the total. Tags [ShowFrame, ShowFrame, matching PlaceObject,
            // ShowFrame] give frame 3 of 3. A single-frame sprite reports frame -1.
            frame = 1;
            int frameCount = 0;
            bool found = false;
            foreach (Tag tag in m_Tags)
            {
                // Only the first match sets the instance name; the exact-type test skips
                // subclasses of PlaceObject.
                if (!found && tag.GetType() == typeof(PlaceObject) && (tag as PlaceObject).m_CharacterId == id)
                {
                    instance = (tag as PlaceObject).m_Name;
                    found = true;
                }
                else if (tag.Type == Tag.TagType.ShowFrame)
                {
                    if (!found)
                    {
                        ++frame;
                    }

                    ++frameCount;
                }
            }

            if (frameCount == 1)
            {
                frame = -1;
            }

            return found;
        }

        public override bool IsReferred(string symbol, out int frame, out string instance)
        {
            base.IsReferred(symbol, out frame, out instance);

            frame = 1;
            int frameCount = 0;
            bool found = false;
            foreach (Tag tag in m_Tags)
            {
                // Uses the same frame logic as the id overload but matches the class names that
                // PlaceObject3 tags carry.
                if (!found && tag.GetType() == typeof(PlaceObject) && (tag as PlaceObject).m_ClassName == symbol)
                {
                    instance = (tag as PlaceObject).m_Name;
                    found = true;
                }
                else if (tag.Type == Tag.TagType.ShowFrame)
                {
                    if (!found)
                    {
                        ++frame;
                    }

                    ++frameCount;
                }
            }

            if (frameCount == 1)
            {
                frame = -1;
            }

            return found;
        }

    } // End of class DefineSprite
} // End of namespace swf
