// Stands in for wspbuilder.exe: packs the project's 12/ (SharePoint root) and GAC/ folders with a manifest.xml
// into a SharePoint solution package (.wsp, a cabinet file made by Debian's gcab) in the current (project) folder.
// Usage: mono wspbuilder.exe -BuildWSP true -WSPName NAME.wsp [-Excludepaths "PATH;PATH"] [-ResetWebServer true]
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace WSPBuilder
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            var options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i + 1 < args.Length; i += 2) options[args[i].TrimStart('-')] = args[i + 1];
            string value;
            if (!options.TryGetValue("BuildWSP", out value) || !bool.Parse(value))
            {
                Console.WriteLine("Nothing to do: -BuildWSP true not given");
                return 0;
            }

            string project = Directory.GetCurrentDirectory();
            string wspName = options.TryGetValue("WSPName", out value) ? value : Path.GetFileName(project) + ".wsp";
            string[] excluded = (options.TryGetValue("Excludepaths", out value) ? value : string.Empty)
                .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(p => Path.GetFullPath(p.Trim('"'))).ToArray();
            bool reset = options.TryGetValue("ResetWebServer", out value) && bool.Parse(value);
            Console.WriteLine("Building {0} from {1}", wspName, project);

            XNamespace ns = "http://schemas.microsoft.com/sharepoint/";
            string id = new Guid(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(wspName))).ToString();
            var manifest = new XElement(ns + "Solution", new XAttribute("SolutionId", id), new XAttribute("ResetWebServer", reset ? "TRUE" : "FALSE"));
            var sections = new Dictionary<string, XElement>();
            var packed = new List<KeyValuePair<string, string>>();
            Action<string, string, string, XAttribute> add = (section, item, location, extra) =>
            {
                if (!sections.ContainsKey(section)) manifest.Add(sections[section] = new XElement(ns + section));
                sections[section].Add(new XElement(ns + item, new XAttribute("Location", location), extra));
            };

            foreach (string file in Files(Path.Combine(project, "12"), excluded))
            {
                string path = Relative(Path.Combine(project, "12"), file);
                string location = path;
                if (path.StartsWith("TEMPLATE\\FEATURES\\", StringComparison.OrdinalIgnoreCase))
                {
                    location = path.Substring("TEMPLATE\\FEATURES\\".Length);
                    if (Path.GetFileName(path).Equals("feature.xml", StringComparison.OrdinalIgnoreCase)) add("FeatureManifests", "FeatureManifest", location, null);
                }
                else if (path.StartsWith("TEMPLATE\\", StringComparison.OrdinalIgnoreCase))
                {
                    location = path.Substring("TEMPLATE\\".Length);
                    add("TemplateFiles", "TemplateFile", location, null);
                }
                else
                {
                    add("RootFiles", "RootFile", location, null);
                }

                packed.Add(new KeyValuePair<string, string>(file, location));
            }

            // Only .dll files under GAC/ are packed, each for the global assembly cache. With the
            // 12/ folder, that is all this stub reads, while wspbuilder also takes other project
            // folders, such as 80/.
            foreach (string file in Files(Path.Combine(project, "GAC"), excluded).Where(f => f.EndsWith(".dll", StringComparison.OrdinalIgnoreCase)))
            {
                add("Assemblies", "Assembly", Path.GetFileName(file), new XAttribute("DeploymentTarget", "GlobalAssemblyCache"));
                packed.Add(new KeyValuePair<string, string>(file, Path.GetFileName(file)));
            }

            string staging = Path.Combine(Path.GetTempPath(), "wspbuilder-" + Guid.NewGuid().ToString("N"));
            try
            {
                Directory.CreateDirectory(staging);
                manifest.Save(Path.Combine(staging, "manifest.xml"));
                foreach (var file in packed)
                {
                    string target = Path.Combine(staging, file.Value.Replace('\\', Path.DirectorySeparatorChar));
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.Copy(file.Key, target, true);
                    Console.WriteLine("  {0} -> {1}", Relative(project, file.Key), file.Value);
                }

                string wsp = Path.Combine(project, wspName);
                var gcab = new ProcessStartInfo("gcab", "-c -z \"" + wsp + "\" manifest.xml " +
                    string.Join(" ", packed.Select(f => "\"" + f.Value.Replace('\\', '/') + "\"").Distinct()))
                { WorkingDirectory = staging, UseShellExecute = false };
                using (var process = Process.Start(gcab))
                {
                    process.WaitForExit();
                    if (process.ExitCode != 0) throw new Exception("gcab exited with code " + process.ExitCode);
                }

                Console.WriteLine("{0} created: manifest.xml and {1} file(s)", wspName, packed.Count);
                return 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Build WSP failed: " + ex.Message);
                return 1;
            }
            finally
            {
                Directory.Delete(staging, true);
            }
        }

        private static IEnumerable<string> Files(string folder, string[] excluded)
        {
            return Directory.Exists(folder)
                ? Directory.GetFiles(folder, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal)
                    .Where(f => !excluded.Any(e => f.StartsWith(e + Path.DirectorySeparatorChar)))
                : Enumerable.Empty<string>();
        }

        private static string Relative(string folder, string file)
        {
            return file.Substring(folder.Length + 1).Replace(Path.DirectorySeparatorChar, '\\');
        }
    }
}
