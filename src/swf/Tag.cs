/*
 * Base of the tag classes. TagType gives the SWF tag codes this program knows. m_TagReaders maps
 * each code to the class that handles it and stays empty until RegisterTagReader fills it. Read
 * stores the record's type, and PostProcess does nothing unless a subclass overrides it. Several
 * codes share one class, and the stored m_Type lets such a class tell which code it came from.
 */
using System.Collections.Generic;

namespace swf
{
    public class Tag
    {
        /// <summary>
        /// Numeric values are the tag codes as they appear in a record header.
        /// </summary>
        public enum TagType
        {
            End = 0,
            ShowFrame = 1,
            DefineShape = 2,
            DefineBits = 6,
            DefineBitsLossless = 20,
            DefineBitsJPEG2 = 21,
            DefineShape2 = 22,
            PlaceObject2 = 26,
            DefineShape3 = 32,
            DefineBitsJPEG3 = 35,
            DefineBitsLossless2 = 36,
            DefineSprite = 39,
            FrameLabel = 43,
            DefineFont2 = 48,
            ExportAssets = 56,
            PlaceObject3 = 70,
            ImportAssets2 = 71,
            DefineFont3 = 75,
            SymbolClass = 76,
            DefineShape4 = 83,
            DefineBitsJPEG4 = 90,
        };

        /// <summary>
        /// Static, so a single map serves every file and every scan.
        /// </summary>
        public static Dictionary<TagType, System.Type> m_TagReaders = new Dictionary<TagType, System.Type>();

        public TagType m_Type;

        public TagType Type
        {
            get { return m_Type; }
        }

        public static void RegisterTagReader()
        {
            // ShowFrame uses the base class, whose Read keeps only the type.
            m_TagReaders[TagType.ShowFrame] = typeof(Tag);
            // The four shape codes share DefineShape, and the six bitmap codes below share
            // DefineBits. End is never registered.
            m_TagReaders[TagType.DefineShape] = typeof(DefineShape);
            m_TagReaders[TagType.DefineShape2] = typeof(DefineShape);
            m_TagReaders[TagType.DefineShape3] = typeof(DefineShape);
            m_TagReaders[TagType.DefineShape4] = typeof(DefineShape);
            m_TagReaders[TagType.DefineBits] = typeof(DefineBits);
            m_TagReaders[TagType.DefineBitsJPEG2] = typeof(DefineBits);
            m_TagReaders[TagType.DefineBitsJPEG3] = typeof(DefineBits);
            m_TagReaders[TagType.DefineBitsJPEG4] = typeof(DefineBits);
            m_TagReaders[TagType.DefineBitsLossless] = typeof(DefineBits);
            m_TagReaders[TagType.DefineBitsLossless2] = typeof(DefineBits);
            m_TagReaders[TagType.PlaceObject2] = typeof(PlaceObject);
            m_TagReaders[TagType.PlaceObject3] = typeof(PlaceObject);
            m_TagReaders[TagType.DefineSprite] = typeof(DefineSprite);
            m_TagReaders[TagType.FrameLabel] = typeof(FrameLabel);
            m_TagReaders[TagType.DefineFont2] = typeof(DefineFont);
            m_TagReaders[TagType.DefineFont3] = typeof(DefineFont);
            m_TagReaders[TagType.ExportAssets] = typeof(ExportAssets);
            m_TagReaders[TagType.ImportAssets2] = typeof(ImportAssets);
            m_TagReaders[TagType.SymbolClass] = typeof(SymbolClass);
        }

        /// <summary>
        /// Overrides call this first, as Definition does, so m_Type is set before the rest of the
        /// body is read.
        /// </summary>
        public virtual void Read(RecordHeader header, SwfReader reader, File file)
        {
            m_Type = header.m_Type;
        }

        /// <summary>
        /// Called only after every file has been read, with the complete list.
        /// </summary>
        public virtual void PostProcess(List<File> swfFiles)
        {
        }

    } // End of class Tag
} // End of namespace swf
