// Stands in, for net10.0 only, for the file-tracking classes of .NET Framework's MSBuild
// (Microsoft.Build.Utilities: CanonicalTrackedInputFiles, CanonicalTrackedOutputFiles, FileTracker,
// DependencyFilter), which .NET's MSBuild lacks. They read and write the .tlog files the tasks name
// ("^ROOTING MARKER" lines, each followed by the upper-case full paths read or written for it) and
// decide from the files' times which sources are out of date. Only the members 006's
// BELRAVELCompilerTask calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Build.Framework;

namespace Microsoft.Build.Utilities
{
    public delegate bool DependencyFilter(string fullPath);

    public static class FileTracker
    {
        /// <summary>The source's upper-case full path (several sources: sorted, joined by '|').</summary>
        public static string FormatRootingMarker(ITaskItem source)
        {
            return FormatRootingMarker(new[] { source });
        }

        public static string FormatRootingMarker(ITaskItem[] sources)
        {
            var names = sources.Select(s => Path.GetFullPath(s.ItemSpec).ToUpperInvariant()).ToList();
            names.Sort(StringComparer.Ordinal);
            return string.Join("|", names);
        }
    }

    internal static class TrackingLog
    {
        public static Dictionary<string, Dictionary<string, bool>> Read(ITaskItem[] tlogFiles, out bool available)
        {
            var table = new Dictionary<string, Dictionary<string, bool>>(StringComparer.OrdinalIgnoreCase);
            available = tlogFiles != null && tlogFiles.Length > 0;
            foreach (string file in Expand(tlogFiles))
            {
                if (!File.Exists(file))
                {
                    available = false;
                    continue;
                }
                Dictionary<string, bool> entries = null;
                foreach (string line in File.ReadAllLines(file))
                {
                    if (line.Length == 0 || line[0] == '#')
                        continue;
                    if (line[0] == '^')
                    {
                        string marker = line.Substring(1);
                        if (!table.TryGetValue(marker, out entries))
                            table[marker] = entries = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
                    }
                    else if (entries != null)
                    {
                        entries[line] = true;
                    }
                }
            }
            return table;
        }

        /// <summary>Tlog names may hold '*' in their file name, as the tasks' patterns do.</summary>
        public static IEnumerable<string> Expand(ITaskItem[] tlogFiles)
        {
            foreach (ITaskItem item in tlogFiles ?? new ITaskItem[0])
            {
                string name = Path.GetFullPath(item.ItemSpec);
                if (Path.GetFileName(name).IndexOf('*') < 0)
                {
                    yield return name;
                }
                else if (Directory.Exists(Path.GetDirectoryName(name)))
                {
                    foreach (string file in Directory.GetFiles(Path.GetDirectoryName(name), Path.GetFileName(name)))
                        yield return file;
                }
            }
        }

        public static void Save(ITaskItem[] tlogFiles, Dictionary<string, Dictionary<string, bool>> table)
        {
            string file = Expand(tlogFiles).FirstOrDefault();
            if (file == null)
                return;
            var text = new StringBuilder();
            foreach (var entry in table)
            {
                text.Append('^').Append(entry.Key).Append("\r\n");
                foreach (string name in entry.Value.Keys)
                    text.Append(name).Append("\r\n");
            }
            File.WriteAllText(file, text.ToString(), Encoding.Unicode);
        }

        public static void Remove(Dictionary<string, Dictionary<string, bool>> table, ITaskItem[] sources)
        {
            if (sources == null || sources.Length == 0)
                return;
            table.Remove(FileTracker.FormatRootingMarker(sources));
            foreach (ITaskItem source in sources)
                table.Remove(FileTracker.FormatRootingMarker(source));
        }

        /// <summary>The file's last write time, or null when it is missing. The tlogs hold
        /// upper-case paths, which name the file on Windows' case-blind file system; here each part
        /// of the path is matched ignoring case.</summary>
        public static DateTime? WriteTime(string path)
        {
            string found = File.Exists(path) ? path : FindIgnoringCase(path);
            return found == null ? (DateTime?)null : File.GetLastWriteTimeUtc(found);
        }

        private static string FindIgnoringCase(string path)
        {
            string full = Path.GetFullPath(path);
            string current = Path.GetPathRoot(full);
            foreach (string part in full.Substring(current.Length).Split(Path.DirectorySeparatorChar))
            {
                if (part.Length == 0 || !Directory.Exists(current))
                    return null;
                string next = Directory.EnumerateFileSystemEntries(current)
                    .FirstOrDefault(e => string.Equals(Path.GetFileName(e), part, StringComparison.OrdinalIgnoreCase));
                if (next == null)
                    return null;
                current = next;
            }
            return File.Exists(current) ? current : null;
        }
    }

    public class CanonicalTrackedOutputFiles
    {
        private readonly ITaskItem[] tlogFiles;
        internal readonly Dictionary<string, Dictionary<string, bool>> DependencyTable;
        internal readonly bool TlogAvailable;

        public CanonicalTrackedOutputFiles(ITaskItem[] tlogFiles) : this(null, tlogFiles)
        {
        }

        /// <summary>
        /// ownerTask is ignored in this stub as well, so nothing is logged.
        /// </summary>
        public CanonicalTrackedOutputFiles(ITask ownerTask, ITaskItem[] tlogFiles)
        {
            this.tlogFiles = tlogFiles;
            DependencyTable = TrackingLog.Read(tlogFiles, out TlogAvailable);
        }

        public void AddComputedOutputForSourceRoot(string sourceKey, string computedOutput)
        {
            if (!DependencyTable.TryGetValue(sourceKey, out var outputs))
                DependencyTable[sourceKey] = outputs = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
            outputs[computedOutput] = true;
        }

        public void RemoveEntriesForSource(ITaskItem[] source)
        {
            TrackingLog.Remove(DependencyTable, source);
        }

        public void SaveTlog()
        {
            TrackingLog.Save(tlogFiles, DependencyTable);
        }
    }

    public class CanonicalTrackedInputFiles
    {
        private readonly ITaskItem[] tlogFiles;
        private readonly ITaskItem[] sourceFiles;
        private readonly ITaskItem[] excludedInputPaths;
        private readonly CanonicalTrackedOutputFiles outputs;
        private readonly Dictionary<string, Dictionary<string, bool>> dependencyTable;
        private readonly bool tlogAvailable;

        public CanonicalTrackedInputFiles(ITaskItem[] tlogFiles, ITaskItem[] sourceFiles, CanonicalTrackedOutputFiles outputs, bool useMinimalRebuildOptimization, bool maintainCompositeRootingMarkers)
            : this(null, tlogFiles, sourceFiles, null, outputs, useMinimalRebuildOptimization, maintainCompositeRootingMarkers)
        {
        }

        /// <summary>
        /// In this stub, ownerTask, useMinimalRebuildOptimization and
        /// maintainCompositeRootingMarkers are ignored. MSBuild's class logs its up-to-date
        /// decisions through ownerTask, but nothing is logged here.
        /// </summary>
        public CanonicalTrackedInputFiles(ITask ownerTask, ITaskItem[] tlogFiles, ITaskItem[] sourceFiles, ITaskItem[] excludedInputPaths, CanonicalTrackedOutputFiles outputs, bool useMinimalRebuildOptimization, bool maintainCompositeRootingMarkers)
        {
            this.tlogFiles = tlogFiles;
            this.sourceFiles = sourceFiles ?? new ITaskItem[0];
            this.excludedInputPaths = excludedInputPaths ?? new ITaskItem[0];
            this.outputs = outputs;
            dependencyTable = TrackingLog.Read(tlogFiles, out tlogAvailable);
        }

        /// <summary>Sources with no tlog entry, a missing output, or a dependency (or the source
        /// itself) missing or newer than its oldest output; all sources when a tlog is missing.</summary>
        public ITaskItem[] ComputeSourcesNeedingCompilation()
        {
            if (!tlogAvailable || outputs == null || !outputs.TlogAvailable)
                return sourceFiles;
            var excluded = excludedInputPaths.Select(p => Path.GetFullPath(p.ItemSpec).ToUpperInvariant()).ToList();
            var result = new List<ITaskItem>();
            foreach (ITaskItem source in sourceFiles)
            {
                if (NeedsCompilation(source, excluded))
                    result.Add(source);
            }
            return result.ToArray();
        }

        private bool NeedsCompilation(ITaskItem source, List<string> excluded)
        {
            string marker = FileTracker.FormatRootingMarker(source);
            if (!outputs.DependencyTable.TryGetValue(marker, out var written) || written.Count == 0)
                return true;
            if (!dependencyTable.TryGetValue(marker, out var read))
                return true;
            DateTime oldestOutput = DateTime.MaxValue;
            foreach (string output in written.Keys)
            {
                DateTime? time = TrackingLog.WriteTime(output);
                if (time == null)
                    return true;
                if (time.Value < oldestOutput)
                    oldestOutput = time.Value;
            }
            foreach (string input in read.Keys.Concat(new[] { marker }))
            {
                if (excluded.Any(e => input.StartsWith(e, StringComparison.OrdinalIgnoreCase)))
                    continue;
                DateTime? time = TrackingLog.WriteTime(input);
                if (time == null || time.Value > oldestOutput)
                    return true;
            }
            return false;
        }

        public void RemoveEntriesForSource(ITaskItem[] source)
        {
            TrackingLog.Remove(dependencyTable, source);
        }

        public void SaveTlog()
        {
            TrackingLog.Save(tlogFiles, dependencyTable);
        }
    }
}
