using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

/// <summary>
/// The main window: scans a folder of SWF files and shows each file's definitions, bitmap previews and referers
/// </summary>
public class MainForm : Form
{
    internal TextBox m_FolderTextBox = new TextBox();
    internal Button m_ScanButton = new Button();
    internal ProgressBar m_ProgressBar = new ProgressBar();
    internal Label m_FileLabel = new Label();
    internal TreeView m_TreeView = new TreeView();
    internal PictureBox m_PictureBox = new PictureBox();
    internal RichTextBox m_RichTextBox = new RichTextBox();
    private BackgroundWorker m_Worker = new BackgroundWorker();

    public MainForm()
    {
        Text = "SWF Bitmap Viewer";
        Width = 900;
        Height = 600;

        Panel top = new Panel();
        top.Dock = DockStyle.Top;
        top.Height = 56;
        m_FolderTextBox.SetBounds(8, 8, 500, 24);
        m_ScanButton.SetBounds(516, 6, 80, 26);
        m_ScanButton.Text = "Scan";
        m_ScanButton.Click += OnScanClick;
        m_ProgressBar.SetBounds(8, 34, 300, 16);
        // The range is 0..200, not 0..100. Every ProgressPercentage the worker reports must fall
        // in this range, or setting Value throws.
        m_ProgressBar.Maximum = 200;
        m_FileLabel.SetBounds(316, 34, 560, 18);
        top.Controls.AddRange(new Control[] { m_FolderTextBox, m_ScanButton, m_ProgressBar, m_FileLabel });

        SplitContainer split = new SplitContainer();
        split.Dock = DockStyle.Fill;
        m_TreeView.Dock = DockStyle.Fill;
        // Keeps the selected node highlighted while focus is in the text box.
        m_TreeView.HideSelection = false;
        m_TreeView.AfterSelect += OnNodeSelect;
        split.Panel1.Controls.Add(m_TreeView);
        m_PictureBox.Dock = DockStyle.Top;
        m_PictureBox.Height = 200;
        m_PictureBox.SizeMode = PictureBoxSizeMode.Zoom;
        m_RichTextBox.Dock = DockStyle.Fill;
        m_RichTextBox.ReadOnly = true;
        m_RichTextBox.Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericMonospace, 9);
        m_RichTextBox.MouseClick += OnTextClick;
        split.Panel2.Controls.Add(m_RichTextBox);
        // Docking is laid out from the last-added control backwards. Adding the picture box after
        // the text box lets its Top dock claim space before Fill takes the rest. The same holds
        // for the top panel, which is added after split below.
        split.Panel2.Controls.Add(m_PictureBox);

        Controls.Add(split);
        Controls.Add(top);
        split.SplitterDistance = 300;

        m_Worker.WorkerReportsProgress = true;
        m_Worker.DoWork += OnScan;
        m_Worker.ProgressChanged += OnScanProgress;
        m_Worker.RunWorkerCompleted += OnScanCompleted;
    }

    private void OnScanClick(object sender, System.EventArgs e)
    {
        string folder = m_FolderTextBox.Text.Trim();
        if (folder.Length == 0 || !Directory.Exists(folder))
        {
            MessageBox.Show(this, "Please type the path of an existing folder.", Text);
            return;
        }

        // The button stays disabled until OnScanCompleted. This also keeps RunWorkerAsync from
        // being called while the worker is busy, which would throw.
        m_ScanButton.Enabled = false;
        m_TreeView.Nodes.Clear();
        // Trailing separators are stripped before the folder becomes every swf.File's base path.
        // For example, "/tmp/x/" is passed as "/tmp/x".
        m_Worker.RunWorkerAsync(folder.TrimEnd('/', '\\'));
    }

    private void OnScan(object sender, DoWorkEventArgs e)
    {
        // Runs on the worker thread, so it touches no controls; it only reports progress through
        // m_Worker. An exception thrown here reaches OnScanCompleted as e.Error.
        string folder = (string)e.Argument;
        List<swf.File> files = new List<swf.File>();
        foreach (string path in Directory.GetFiles(folder, "*.swf", SearchOption.AllDirectories))
        {
            swf.File file = new swf.File(path, folder);
            file.Read(m_Worker);
            files.Add(file);
        }
        // Must follow the read loop: a definition's referers can sit in any other file, so that
        // file must already be read.
        foreach (swf.File file in files)
        {
            file.PostProcess(files);
        }
        // Must follow PostProcess, because the RTF referer trees are built from the referers it
        // collected.
        foreach (swf.File file in files)
        {
            file.GenRtfParagraph(m_Worker);
        }
        e.Result = files;
    }

    private void OnScanProgress(object sender, ProgressChangedEventArgs e)
    {
        // Runs on the UI thread. UserState must be the swf.File in progress; anything else makes
        // the cast yield null and the next line throw.
        m_ProgressBar.Value = e.ProgressPercentage;
        m_FileLabel.Text = (e.UserState as swf.File).DisplayName;
    }

    private void OnScanCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
        // Re-enabled before the error check, so a failed scan can be retried. On error the cleared
        // tree stays empty.
        m_ScanButton.Enabled = true;
        if (e.Error != null)
        {
            MessageBox.Show(this, e.Error.Message, Text);
            return;
        }

        foreach (swf.File file in (List<swf.File>)e.Result)
        {
            // The file node's Tag is the File itself. OnNodeSelect treats every Tag as a
            // swf.Definition, so selecting a file node works only because File is one.
            TreeNode fileNode = m_TreeView.Nodes.Add(file.DisplayName);
            fileNode.Tag = file;
            foreach (swf.Definition definition in file.m_Dictionary.Values)
            {
                fileNode.Nodes.Add(definition.DisplayName).Tag = definition;
            }
        }
    }

    private void OnNodeSelect(object sender, TreeViewEventArgs e)
    {
        swf.Definition definition = e.Node.Tag as swf.Definition;
        // The colour table's first entry is empty, so \cf0 is the default colour. \cf1 is the dark
        // blue defined here, which GenRtfParagraph uses for values.
        m_RichTextBox.Rtf = @"{\rtf1\ansi{\colortbl ;\red0\green0\blue192;}" + definition.m_RtfParagraph + "}";
        swf.DefineBits bits = definition as swf.DefineBits;
        m_PictureBox.Image = (bits != null) ? bits.Thumbnail : null;
    }

    /// <summary>
    /// Opens the link that the click lands on ("Open fla"); Mono's RichTextBox doesn't detect file:// links
    /// </summary>
    private void OnTextClick(object sender, MouseEventArgs e)
    {
        int index = m_RichTextBox.GetCharIndexFromPosition(e.Location);
        string text = m_RichTextBox.Text;
        int link = text.IndexOf("file://");
        int end = (link >= 0) ? text.IndexOf('\n', link) : -1;
        if (link >= 0 && index >= link && index < end)
        {
            string url = text.Substring(link, end - link).Trim();
            try
            {
                Process.Start(url);
            }
            catch (Win32Exception)
            {
                // Mono's shell execute opens no documents: hand the link to the desktop's opener
                Process.Start("xdg-open", "\"" + url + "\"");
            }
        }
    }

} // End of class MainForm
