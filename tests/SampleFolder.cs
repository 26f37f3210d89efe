using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;

/// <summary>
/// Writes a folder of SWF files as Flash writes them and scans it through the main window, as a user does.
/// lib.swf (CWS): bitmaps 1 JPEG2 red, 2 Lossless2 green, 3 JPEG3 blue with alpha 128; shape 4 fills with 1;
/// sprite 6 (lib_fla.Hero_1, exported as hero) places 4 as "bg" in frame 2; font 7; the timeline places 6 as
/// "hero1" in frame 1 and class AlphaPic (bitmap 3) as "pic" in frame 2; "lib Report.txt" names 1 and 2.
/// game/main.swf (FWS): imports hero from ../lib.swf as 10; colour-mapped bitmaps 16 (Lossless, red and blue rows)
/// and 17 (Lossless2, half-transparent green), 15-bit bitmap 18 (white), 32-bit bitmap 19 (Lossless, blue, reserved byte 0);
/// shape 14 fills with 16; sprite 15 places 14 as "a" and 10 as "p2"; the timeline places 10 as "player" and 15 as
/// "box" in its one frame.
/// game/wrong.swf imports lib.swf from its own folder, where there is none. bad.swf is no SWF.
/// </summary>
public class SampleFolder : IDisposable
{
    public string m_Folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    public MainForm m_Form;

    public SampleFolder()
    {
        Directory.CreateDirectory(Path.Combine(m_Folder, "game"));
        byte[] blue = Jpeg(Color.Blue);
        WriteSwf("lib.swf", true,
            Tag(21, U16(1), Jpeg(Color.Red)),
            Tag(36, U16(2), new byte[] { 5, 8, 0, 4, 0 }, Zlib(Enumerable.Repeat(new byte[] { 255, 0, 128, 0 }, 32).SelectMany(b => b).ToArray())),
            Tag(35, U16(3), BitConverter.GetBytes(blue.Length), blue, Zlib(Enumerable.Repeat((byte)128, 1200).ToArray())),
            Tag(2, U16(4), new byte[] { 0, 1, 0x41 }, U16(1), new byte[] { 0 }),
            Tag(39, U16(6), U16(2), Tag(1), Place(1, 4, "bg"), Tag(1), Tag(0)),
            Tag(48, U16(7), new byte[] { 0, 1, 5 }, Encoding.ASCII.GetBytes("Arial"), U16(0)),
            Tag(76, U16(2), U16(6), Str("lib_fla.Hero_1"), U16(3), Str("AlphaPic")),
            Tag(56, U16(1), U16(6), Str("hero")),
            Place(1, 6, "hero1"), Tag(1),
            Tag(70, new byte[] { 0x24, 0x08 }, U16(2), Str("AlphaPic"), new byte[] { 0 }, Str("pic")), Tag(1));
        System.IO.File.WriteAllText(Path.Combine(m_Folder, "lib Report.txt"), "lib.swf Movie Report\n------\n\n"
            + "Bitmap          Compressed    Original      Compression\n------          ----------    --------\n"
            + "red.jpg                 900        4800      Imported JPEG Quality=80\n"
            + "green.png                60         128      Lossless\n----------------------\n");
        System.IO.File.WriteAllBytes(Path.Combine(m_Folder, "lib.fla"), new byte[0]);
        WriteSwf("game/main.swf", false,
            Tag(71, Str("../lib.swf"), new byte[] { 1, 0 }, U16(1), U16(10), Str("hero")),
            Tag(20, U16(16), new byte[] { 3, 3, 0, 2, 0, 1 }, Zlib(new byte[] { 255, 0, 0, 0, 0, 255, 0, 0, 0, 0, 1, 1, 1, 0 })),
            Tag(36, U16(17), new byte[] { 3, 5, 0, 1, 0, 0 }, Zlib(new byte[] { 0, 128, 0, 128, 0, 0, 0, 0, 0, 0, 0, 0 })),
            Tag(20, U16(18), new byte[] { 4, 3, 0, 1, 0 }, Zlib(new byte[] { 0x7f, 0xff, 0x7f, 0xff, 0x7f, 0xff, 0, 0 })),
            Tag(20, U16(19), new byte[] { 5, 1, 0, 1, 0 }, Zlib(new byte[] { 0, 0, 0, 255 })),
            Tag(22, U16(14), new byte[] { 0, 1, 0x41 }, U16(16), new byte[] { 0 }),
            Tag(39, U16(15), U16(1), Place(1, 14, "a"), Place(2, 10, "p2"), Tag(1), Tag(0)),
            Place(1, 10, "player"), Place(2, 15, "box"), Tag(1));
        WriteSwf("game/wrong.swf", false, Tag(71, Str("lib.swf"), new byte[] { 1, 0 }, U16(1), U16(10), Str("hero")), Place(1, 10, "ghost"), Tag(1));
        System.IO.File.WriteAllText(Path.Combine(m_Folder, "bad.swf"), "not a SWF file");

        m_Form = Scan(m_Folder);
    }

    public static MainForm Scan(string folder)
    {
        SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
        MainForm form = new MainForm();
        form.Show();
        form.m_FolderTextBox.Text = folder;
        form.m_ScanButton.PerformClick();
        DateTime end = DateTime.Now.AddSeconds(30);
        while (!form.m_ScanButton.Enabled && DateTime.Now < end)
        {
            Application.DoEvents();
            Thread.Sleep(10);
        }
        return form;
    }

    public TreeNode Node(string path, string name)
    {
        TreeNode file = m_Form.m_TreeView.Nodes.Cast<TreeNode>().Single(node => node.Text == path);
        return (name == null) ? file : file.Nodes.Cast<TreeNode>().Single(node => node.Text == name);
    }

    public swf.Definition Definition(string path, string name)
    {
        return (swf.Definition)Node(path, name).Tag;
    }

    public void Dispose()
    {
        m_Form.Dispose();
        Directory.Delete(m_Folder, true);
    }

    private void WriteSwf(string path, bool compressed, params byte[][] tags)
    {
        byte[] body = Concat(new byte[] { 0 }, U16(24 << 8), U16(2), Concat(tags), Tag(0));
        byte[] head = Concat(Encoding.ASCII.GetBytes(compressed ? "CWS" : "FWS"), new byte[] { 9 }, BitConverter.GetBytes(8 + body.Length));
        System.IO.File.WriteAllBytes(Path.Combine(m_Folder, path), Concat(head, compressed ? Zlib(body) : body));
    }

    private static byte[] Tag(int code, params byte[][] parts)
    {
        byte[] body = Concat(parts);
        if (body.Length < 0x3f && code != 20 && code != 21 && code != 35 && code != 36)
        {
            return Concat(U16(code << 6 | body.Length), body);
        }
        return Concat(U16(code << 6 | 0x3f), BitConverter.GetBytes(body.Length), body);
    }

    private static byte[] Place(int depth, int id, string name)
    {
        return Tag(26, new byte[] { 0x26 }, U16(depth), U16(id), new byte[] { 0 }, Str(name));
    }

    private static byte[] U16(int value)
    {
        return BitConverter.GetBytes((ushort)value);
    }

    private static byte[] Str(string text)
    {
        return Concat(Encoding.ASCII.GetBytes(text), new byte[] { 0 });
    }

    private static byte[] Jpeg(Color colour)
    {
        Bitmap bitmap = new Bitmap(40, 30);
        Graphics.FromImage(bitmap).Clear(colour);
        MemoryStream stream = new MemoryStream();
        bitmap.Save(stream, ImageFormat.Jpeg);
        return stream.ToArray();
    }

    private static byte[] Zlib(byte[] data)
    {
        MemoryStream stream = new MemoryStream();
        stream.Write(new byte[] { 0x78, 0x9c }, 0, 2);
        using (DeflateStream deflate = new DeflateStream(stream, CompressionMode.Compress, true))
        {
            deflate.Write(data, 0, data.Length);
        }
        return stream.ToArray();
    }

    private static byte[] Concat(params byte[][] parts)
    {
        return parts.SelectMany(part => part).ToArray();
    }

} // End of class SampleFolder
