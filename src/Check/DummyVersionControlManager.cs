/*
 * Implements IVersionControlManager for use without any version control. Project versioning info
 * always reports nothing, and private version control reports disabled. Every operation lookup,
 * support query, system lookup and remote configuration call throws NotSupportedException. Only 2
 * of its 12 methods return normally.
 */
using System;
using System.Collections.Generic;
using Zenranix.Common;
using Zenranix.Modeler.Core.VersionControl;
using Zenranix.Modeler.Sprintr.Api;
using Zenranix.Modeler.Utility;
using Zenranix.Modeler.VersionControl.Api;

namespace Zenranix.MelroDex.Check {
    [Service]
    internal class DummyVersionControlManager : IVersionControlManager {
        /// <summary>
        /// The same info is returned whatever path is passed: a null first argument and both flags
        /// false.
        /// </summary>
        public ProjectVersioningInfo GetProjectVersioningInfo(string projectFilePath) {
            return new ProjectVersioningInfo(null, false, false);
        }

        public TOperation GetOperation<TOperation>(IVersionControlSystem vcs) where TOperation : IVersionControlOperation {
            throw new NotSupportedException();
        }

        public TOperation GetOperation<TOperation>(string projectDirectory) where TOperation : IVersionControlOperation {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Even the Try variants throw rather than return an empty Option, so probing for an
        /// operation raises an exception.
        /// </summary>
        public Option<TOperation> TryGetOperation<TOperation>(IVersionControlSystem vcs) where TOperation : IVersionControlOperation {
            throw new NotSupportedException();
        }

        public Option<TOperation> TryGetOperation<TOperation>(string projectDirectory) where TOperation : IVersionControlOperation {
            throw new NotSupportedException();
        }

        /// <summary>
        /// This throws instead of returning false, so it cannot serve as a guard before calling
        /// GetOperation.
        /// </summary>
        public bool IsOperationSupported<TOperation>(IVersionControlSystem vcs) where TOperation : IVersionControlOperation {
            throw new NotSupportedException();
        }

        public bool IsOperationSupported<TOperation>(string projectDirectory) where TOperation : IVersionControlOperation {
            throw new NotSupportedException();
        }

        public Option<IVersionControlSystem> GetVersionControlSystem(RepositoryType repositoryType) {
            throw new NotSupportedException();
        }

        public IReadOnlyList<IVersionControlSystem> GetSupportedPrivateVersionControlSystems(out IVersionControlSystem defaultPrivateVersionControlSystem) {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Reports private version control as disabled, which is one of the two answers this class
        /// gives without throwing.
        /// </summary>
        public bool IsPrivateVersionControlEnabled() {
            return false;
        }

        public void UpdateTemporaryRemoteConfiguration(IVersionControlSystem versionControlSystem, string projectDirectoryPath) {
            throw new NotSupportedException();
        }

        public void FetchAndUpdateTemporaryRemoteCredentialsForSprintrProject(IVersionControlSystem versionControlSystem, string sprintrProjectId) {
            throw new NotSupportedException();
        }
    }
}
