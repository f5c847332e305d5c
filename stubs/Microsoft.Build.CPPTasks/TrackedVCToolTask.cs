// Stands in for the VC++ task library's TrackedVCToolTask (Microsoft.Build.CPPTasks): the tracking
// settings and tlog names a tracked tool task carries. Recording a tool's file reads and writes
// needs the Windows file tracker, which does not run here, so a task built on this class (the
// linkers, the archiver, the ELF converter) runs its tool on every build, as the VC++ tasks do with
// TrackFileAccess off.
using System.Resources;
using Microsoft.Build.Framework;

namespace Microsoft.Build.CPPTasks
{
    public abstract class TrackedVCToolTask : VCToolTask
    {
        protected TrackedVCToolTask(ResourceManager taskResources) : base(taskResources)
        {
        }

        protected abstract string CommandTLogName { get; }
        protected abstract string[] ReadTLogNames { get; }
        protected abstract string[] WriteTLogNames { get; }
        protected abstract ITaskItem[] TrackedInputFiles { get; }
        protected virtual string TrackerIntermediateDirectory => "";
        public virtual bool AttributeFileTracking => false;
        protected virtual bool MaintainCompositeRootingMarkers => false;

        public bool TrackFileAccess { get; set; }
        public bool MinimalRebuildFromTracking { get; set; }
        public ITaskItem[] ExcludedInputPaths { get; set; }
        public ITaskItem TLogCommandFile { get; set; }
        public ITaskItem[] TLogReadFiles { get; set; }
        public ITaskItem[] TLogWriteFiles { get; set; }

        [Output]
        public bool SkippedExecution { get; set; }
    }
}
