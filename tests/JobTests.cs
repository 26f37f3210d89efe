/*
 * Tests the program's jobs end to end through one MainForm that the SampleFolder fixture scans
 * once and shares with every test in the class. Tests select tree nodes, then read back the rich
 * text with "\r" removed or sample pixels from bitmap thumbnails. Because the form is shared, each
 * test's selection replaces the previous one.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

/// <summary>
/// The jobs of the program, each through the main window on the files of SampleFolder
/// </summary>
public class JobTests : IClassFixture<SampleFolder>
{
    private SampleFolder m_Sample;

    public JobTests(SampleFolder sample)
    {
        m_Sample = sample;
    }

    /// <summary>
    /// Setting SelectedNode raises AfterSelect, which rewrites the text box before Text is read.
    /// Removing "\r" lets expectations use "\n" only.
    /// </summary>
    private string Select(string path, string name)
    {
        m_Sample.m_Form.m_TreeView.SelectedNode = m_Sample.Node(path, name);
        return m_Sample.m_Form.m_RichTextBox.Text.Replace("\r", "");
    }

    /// <summary>
    /// Throws for a definition that is not a DefineBits.
    /// </summary>
    private Color Pixel(string path, string name, int x, int y)
    {
        return ((swf.DefineBits)m_Sample.Definition(path, name)).Thumbnail.GetPixel(x, y);
    }

    [Fact]
    public void ScanReadsEverySwfUnderTheFolderWithProgress()
    {
        // Sorted, because the order Directory.GetFiles returns files in is not fixed. Names are
        // relative to the folder and use "/".
        string[] files = m_Sample.m_Form.m_TreeView.Nodes.Cast<TreeNode>().Select(node => node.Text).OrderBy(text => text).ToArray();
        Assert.Equal(new[] { "bad.swf", "game/main.swf", "game/wrong.swf", "lib.swf" }, files);
        // bad.swf still gets a node but has no definitions.
        Assert.Empty(m_Sample.Node("bad.swf", null).Nodes);
        // 200 is the bar's maximum: the scan reported up to its end.
        Assert.Equal(200, m_Sample.m_Form.m_ProgressBar.Value);
        Assert.EndsWith(".swf", m_Sample.m_Form.m_FileLabel.Text);
    }

    [Fact]
    public void ScanOfAnEmptyFieldOrAMissingFolderShowsAMessageAndScansNothing()
    {
        foreach (string folder in new[] { "", m_Sample.m_Folder + "/missing" })
        {
            MainForm form = new MainForm();
            form.Show();
            form.m_FolderTextBox.Text = folder;
            string caption = null;
            // MessageBox.Show blocks PerformClick in a modal loop. This timer ticks inside that
            // loop, records the modal form's caption and closes it so the click can return.
            Timer timer = new Timer();
            timer.Interval = 100;
            timer.Tick += delegate
            {
                foreach (Form open in Application.OpenForms.Cast<Form>().Where(open => open.Modal).ToArray())
                {
                    caption = open.Text;
                    open.Close();
                }
            };
            timer.Start();
            form.m_ScanButton.PerformClick();
            timer.Stop();
            Assert.Equal(form.Text, caption);
            // No scan started, so the button was never disabled.
            Assert.True(form.m_ScanButton.Enabled);
            Assert.Empty(form.m_TreeView.Nodes);
            form.Dispose();
        }
    }

    [Fact]
    public void TreeHasANodePerDefinitionOfEachFile()
    {
        string[] names = m_Sample.Node("game/main.swf", null).Nodes.Cast<TreeNode>().Select(node => node.Text).ToArray();
        // Children follow the dictionary's order. Bitmaps with neither a report entry nor a class
        // name show their width and height.
        Assert.Equal(new[] { "Lossless (3, 2)", "Lossless (5, 1)", "Lossless (3, 1)", "Lossless (1, 1)", "DefineShape2 14", "DefineSprite 15" }, names);
    }

    [Fact]
    public void SelectingABitmapShowsItsPreviewAndSize()
    {
        string text = Select("lib.swf", "red.jpg");
        Assert.Same(((swf.DefineBits)m_Sample.Definition("lib.swf", "red.jpg")).Thumbnail, m_Sample.m_Form.m_PictureBox.Image);
        // 40 by 30 is the size the fixture's Jpeg helper draws.
        Assert.Contains("Name: red.jpg\n\nID: 1\n\nSize: (40, 30)", text);
        Color red = Pixel("lib.swf", "red.jpg", 10, 10);
        Assert.True(red.R > 200 && red.G < 60 && red.B < 60);

        // A file node is no DefineBits, so the preview is cleared.
        Select("lib.swf", null);
        Assert.Null(m_Sample.m_Form.m_PictureBox.Image);
    }

    [Fact]
    public void PreviewsKeepTheColoursAndAlphaOfEachBitmapFormat()
    {
        Color blue = Pixel("lib.swf", "AlphaPic", 10, 10);
        Assert.True(blue.B > 200 && blue.R < 60 && blue.A == 128);
        Assert.Equal(Color.FromArgb(255, 0, 128, 0), Pixel("lib.swf", "green.png", 2, 2));
        // Colour-mapped rows: row 0 holds red and row 1 blue, both fully opaque.
        Assert.Equal(Color.FromArgb(255, 255, 0, 0), Pixel("game/main.swf", "Lossless (3, 2)", 1, 0));
        Assert.Equal(Color.FromArgb(255, 0, 0, 255), Pixel("game/main.swf", "Lossless (3, 2)", 1, 1));
        Color green = Pixel("game/main.swf", "Lossless (5, 1)", 2, 0);
        Assert.True(green.A == 128 && green.R == 0 && green.G >= 127 && green.B == 0);
        Assert.Equal(Color.FromArgb(255, 255, 255, 255), Pixel("game/main.swf", "Lossless (3, 1)", 1, 0));
        Assert.Equal(Color.FromArgb(255, 0, 0, 255), Pixel("game/main.swf", "Lossless (1, 1)", 0, 0));
    }

    [Fact]
    public void NamesComeFromTheReportThenSymbolClassThenTheType()
    {
        string[] names = m_Sample.Node("lib.swf", null).Nodes.Cast<TreeNode>().Select(node => node.Text).ToArray();
        // The report names bitmaps 1 and 2, SymbolClass names 3 and 6, and the rest fall back to
        // type and ID.
        Assert.Equal(new[] { "red.jpg", "green.png", "AlphaPic", "DefineShape 4", "Hero", "DefineFont2 7" }, names);
    }

    [Fact]
    public void ReferersRunThroughShapesSpritesAndImportsDownToTheTimelines()
    {
        // Bitmap 1 fills shape 4, which sprite 6 (Hero) places as bg in frame 2. Hero is placed on
        // lib's timeline and, imported into main.swf as 10, in sprite 15 and on main's timeline.
        // game/wrong.swf is absent because its import resolves elsewhere.
        Assert.Contains("Referers:\n"
            + "`-- DefineShape 4\n"
            + "    `-- Hero, frame 2, bg\n"
            + "        |-- lib.swf, frame 1, hero1\n"
            + "        |-- DefineSprite 15, p2 (game/main.swf)\n"
            + "        |   `-- game/main.swf, box\n"
            + "        `-- game/main.swf, player\n\n", Select("lib.swf", "red.jpg"));
        Assert.Contains("Name: Hero\n\nID: 6\n\nReferers:\n|-- lib.swf, frame 1, hero1\n", Select("lib.swf", "Hero"));
        Assert.Contains("Referers:\n`-- lib.swf, frame 2, pic\n\n", Select("lib.swf", "AlphaPic"));
        Assert.Contains("Referers:\n`-- DefineShape2 14\n    `-- DefineSprite 15, a\n        `-- game/main.swf, box\n\n", Select("game/main.swf", "Lossless (3, 2)"));
    }

    [Fact]
    public void FileSummaryCountsBitmapsAndLinksTheFla()
    {
        string uri = new System.Uri(System.IO.Path.Combine(m_Sample.m_Folder, "lib.fla")).ToString();
        Assert.Contains("Bitmap Count:3\n\nOpen fla " + uri, Select("lib.swf", null));
        string main = Select("game/main.swf", null);
        Assert.Contains("Bitmap Count:4", main);
        Assert.DoesNotContain("Open fla", main);
    }

} // End of class JobTests
