/*
 * A Definition is a tag with a character ID that registers itself in its File's dictionary when
 * read. After all files are read, PostProcess collects the places that use it as Referers. It asks
 * every definition of a file, and the file itself as the main timeline, through the IsReferred
 * overloads. It searches three ways: by ID in its own file, by SymbolClass name in every file, and
 * by exported name through other files' imports that resolve to its own file. GenRtfParagraph then
 * renders name, ID and the recursive referer tree as RTF.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace swf
{
    public class Definition : Tag
    {
        /// <summary>
        /// One use of a definition: who uses it, the frame (printed only when above 0) and the
        /// instance name (printed only when not null).
        /// </summary>
        public class Referer
        {
            public Definition m_Definition;
            public int m_Frame;
            public string m_Instance;

        } // End of class Referer

        public int m_ID;
        public File m_File;
        public string m_RtfParagraph;
        public List<Referer> m_Referers = new List<Referer>();

        public int ID
        {
            get { return m_ID; }
        }

        public virtual string DisplayName
        {
            get { return m_Type + " " + m_ID; }
        }

        public override void Read(RecordHeader header, SwfReader reader, File file)
        {
            base.Read(header, reader, file);

            m_ID = reader.ReadUI16();
            m_File = file;
            // A later definition with the same ID replaces the earlier one in the dictionary.
            file.m_Dictionary[m_ID] = this;
        }

        public virtual bool IsReferred(int id, out int frame, out string instance)
        {
            // By default a definition refers to nothing; subclasses that place other definitions
            // override both overloads.
            frame = -1;
            instance = null;
            return false;
        }

        public virtual bool IsReferred(string symbol, out int frame, out string instance)
        {
            frame = -1;
            instance = null;
            return false;
        }

        /// <summary>
        /// Finds the definitions and main timelines, of all scanned files, that use this definition
        /// </summary>
        public override void PostProcess(List<File> swfFiles)
        {
            AddReferers(m_File, m_ID, null);

            if (m_File.m_SymbolClass != null && m_File.m_SymbolClass.m_TagName.ContainsKey(m_ID))
            {
                foreach (File swfFile in swfFiles)
                {
                    // The id passed is unused, because a non-null symbol selects the name
                    // overload. Every file is searched, this one included.
                    AddReferers(swfFile, 0, m_File.m_SymbolClass.m_TagName[m_ID]);
                }
            }

            if (m_File.m_ExportAssets != null && m_File.m_ExportAssets.m_Names.ContainsKey(m_ID))
            {
                string name = m_File.m_ExportAssets.m_Names[m_ID];
                string filePath = Path.GetFullPath(m_File.m_FilePath);
                foreach (File swfFile in swfFiles)
                {
                    if (swfFile == m_File)
                    {
                        continue;
                    }

                    foreach (ImportAssets importAssets in swfFile.m_ImportAssets.Values)
                    {
                        // Import URLs are relative to the importing file. For example,
                        // "../lib.swf" from game/main.swf resolves to the folder's lib.swf and
                        // matches, while "lib.swf" from game/wrong.swf resolves to game/lib.swf
                        // and does not.
                        string url = Path.Combine(Path.GetDirectoryName(swfFile.m_FilePath), importAssets.m_URL);
                        if (Path.GetFullPath(url) != filePath)
                        {
                            continue;
                        }

                        foreach (KeyValuePair<int, string> pair in importAssets.m_Names)
                        {
                            if (pair.Value == name)
                            {
                                // The importing file knows the asset by its own local ID, which is
                                // the one searched there; for example, hero imported as 10 into
                                // main.swf.
                                AddReferers(swfFile, pair.Key, null);
                            }
                        }
                    }
                }
            }
        }

        private void AddReferers(File file, int id, string symbol)
        {
            // A copy of the dictionary plus the file itself, so placements on the main timeline
            // count as referers too. Each definition gets a fresh Referer whose out arguments fill
            // its fields directly, and it is kept only when referred.
            List<Definition> definitions = new List<Definition>(file.m_Dictionary.Values);
            definitions.Add(file);
            foreach (Definition definition in definitions)
            {
                Referer referer = new Referer();
                referer.m_Definition = definition;
                bool referred;
                if (symbol == null)
                {
                    referred = definition.IsReferred(id, out referer.m_Frame, out referer.m_Instance);
                }
                else
                {
                    referred = definition.IsReferred(symbol, out referer.m_Frame, out referer.m_Instance);
                }

                if (referred)
                {
                    m_Referers.Add(referer);
                }
            }
        }

        public virtual void GenRtfParagraph()
        {
            StringBuilder str = new StringBuilder();

            // Labels are bold in the default colour (\cf0); values follow in blue (\cf1).
            str.Append(@"\cf0\b Name:\b0\cf1  ");
            str.Append(DisplayName);
            str.Append(@"\par\par");

            str.Append(@"\cf0\b ID:\b0\cf1  ");
            str.Append(ID);
            str.Append(@"\par\par");

            str.Append(@"\cf0\b Referers:\b0\par ");
            // Passing this file's path makes referers from other files show their file name.
            BuildRefererTree(str, m_File.m_FilePath, new List<bool>(), 0);
            str.Append(@"\par\par");

            m_RtfParagraph = str.ToString();
        }

        /// <summary>
        /// One line for each referer, its own referers under it, down to the main timelines
        /// </summary>
        /// <param name="more">for each level above, whether more referers follow at that level</param>
        public void BuildRefererTree(StringBuilder str, string filePath, List<bool> more, int depth)
        {
            for (int i = 0; i < m_Referers.Count; ++i)
            {
                Referer referer = m_Referers[i];
                for (int level = 0; level < depth; ++level)
                {
                    // For each ancestor level, a bar continues while that level still has referers
                    // to come; otherwise four spaces keep the indent.
                    str.Append(more[level] ? "|   " : "    ");
                }
                // The last referer at a level gets "`-- " so the branch closes. For example, with
                // two referers the lines read "|-- A" then "`-- B".
                str.Append(i < m_Referers.Count - 1 ? "|-- " : "`-- ");

                str.Append(referer.m_Definition.DisplayName);
                if (referer.m_Frame > 0)
                {
                    str.Append(", frame ");
                    str.Append(referer.m_Frame);
                }
                if (referer.m_Instance != null)
                {
                    str.Append(", ");
                    str.Append(referer.m_Instance);
                }
                // The file name is appended only for referers outside the file whose paragraph is
                // being built.
                if (referer.m_Definition.m_File != null && referer.m_Definition.m_File.m_FilePath != filePath)
                {
                    str.Append(" (");
                    str.Append(referer.m_Definition.m_File.DisplayName);
                    str.Append(")");
                }
                str.Append(@"\par ");

                // Pushes this level's flag for the children's indentation and pops it afterwards,
                // so the list length always matches depth. Recursion stops at definitions with no
                // referers, such as the main timelines.
                more.Add(i < m_Referers.Count - 1);
                referer.m_Definition.BuildRefererTree(str, filePath, more, depth + 1);
                more.RemoveAt(depth);
            }
        }

    } // End of class Definition
} // End of namespace swf
