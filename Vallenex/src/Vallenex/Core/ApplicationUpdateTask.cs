using System;
using System.Linq;
using System.Threading.Tasks;

namespace Vallenex.Core
{
    /// <summary>
    /// Base for update steps identified by Name. The version threshold is set once in the
    /// constructor and cannot change afterwards.
    /// </summary>
    public abstract class ApplicationUpdateTask
    {
        public abstract string Name { get; }
        public abstract Task<bool> Run();

        public ApplicationUpdateTask(Version pVersionThreshold)
        {
            _versionThreshold = pVersionThreshold;
        }

        private readonly Version _versionThreshold;

        /// <summary>
        /// if a task rely on the version of data updated by another task, it could set a version threshold 
        /// to ensure the other task will catched up its data version first before it runs.
        /// 
        /// only a threshold...it could be well above the actual latest updated version since all tasks are independant
        /// from one another..
        /// </summary>
        public Version VersionThreshold { get { return _versionThreshold; } }
    }
}
