namespace swf
{
    public class FrameLabel : Tag
    {
        public string m_Name;

        public FrameLabel()
        {
        }

        public override void Read(RecordHeader header, SwfReader reader, File file)
        {
            base.Read(header, reader, file);

            // The label is NUL-terminated. Any bytes after it are skipped by the caller's reseek.
            m_Name = reader.ReadSTRING();
        }

    } // End of class FrameLabel
} // End of namespace swf
