/*
 * Authentication UI service that answers every credential prompt by throwing
 * InvalidOperationException, so operations needing interactive credentials fail at once.
 */
using System;
using Zenranix.Modeler.Utility;
using Zenranix.Modeler.VersionControl;

namespace Zenranix.MelroDex.Git
{
    [Service]
    public class EmptyVersionControlAuthenticationUI : IVersionControlAuthenticationUI
    {
        public VersionControlCredentials AskForCredentials(string userName, string repositoryUrl, bool canSaveCredentials)
        {
            throw new InvalidOperationException("mx tool does not support version control authentication");
        }
    }
}
