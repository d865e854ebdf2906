/*
 * Gives each test its own temporary copy of the example data, plus helpers to read and rewrite it
 * and to inspect a PreviewControl. The constructor copies the files from the examples data folder
 * into a fresh folder and points their fixed path at that folder. FileIn, Input and Log then
 * resolve names inside it. Field and Viewer read private fields of Control by reflection, and Run
 * and PdfText capture an external program's standard output.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;


namespace DraroVik.Tests
{
    /// <summary>The example's sample data in a folder of the test's own, the inputs pointed at it.</summary>
    internal class Sample
    {
        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, so every instance gets a separate
        /// folder.
        /// </summary>
        internal readonly string Folder = Path.Combine(Path.GetTempPath(), "DraroVikTest_" + Guid.NewGuid().ToString("N"));
        internal readonly PreviewControl Control = new PreviewControl();

        internal Sample()
        {
            string data = Path.Combine(Path.GetDirectoryName(typeof(Sample).Assembly.Location), "..", "examples", "data");
            Directory.CreateDirectory(Path.Combine(this.Folder, "archive"));
            // The Substring strips the data folder and its separator, so a file keeps its relative
            // name under Folder.
            foreach (string file in Directory.GetFiles(data, "*", SearchOption.AllDirectories))
                File.WriteAllText(this.FileIn(file.Substring(data.Length + 1)), File.ReadAllText(file).Replace("/tmp/DraroVik", this.Folder));
        }

        internal string Log { get { return File.ReadAllText(this.FileIn("DraroVik.log")); } }

        internal string FileIn(string name)
        {
            return Path.Combine(this.Folder, name);
        }

        /// <summary>The input file, each pair of strings replaced in it.</summary>
        internal string Input(string name, params string[] replace)
        {
            string text = File.ReadAllText(this.FileIn(name));
            // Arguments are taken as (old, new) pairs; with an odd count, the last string is
            // ignored.
            for (int i = 0; i + 1 < replace.Length; i += 2)
                text = text.Replace(replace[i], replace[i + 1]);
            File.WriteAllText(this.FileIn(name), text);
            return this.FileIn(name);
        }

        internal T Field<T>(string name)
        {
            return (T)typeof(PreviewControl).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this.Control);
        }

        /// <summary>What the preview's viewer shows.</summary>
        internal string Viewer(string name = "crvPreview")
        {
            // Single throws unless the viewer holds exactly one TextBox.
            return this.Field<Control>(name).Controls.OfType<TextBox>().Single().Text;
        }

        internal static string Run(string program, string arguments)
        {
            using (Process process = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true, StandardOutputEncoding = Encoding.UTF8 }))
            {
                // Standard output is read to the end before WaitForExit, so a full pipe cannot
                // block the child while we wait.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        /// <summary>The PDF's text, ligatures (the printed "ff" of a folder name) as their letters.</summary>
        internal static string PdfText(string file)
        {
            // The "-" argument makes pdftotext write to standard output, and the quotes keep paths
            // with spaces whole.
            return Run("pdftotext", "\"" + file + "\" -").Replace("\uFB00", "ff");
        }
    }
}
