/*
 * Credential store registered as a service that holds nothing: Load, Save and Remove each return a
 * failure result with the same non-localized "Not implemented" message, so no credentials are ever
 * loaded or kept.
 */
using System;
using System.Net;
using Zenranix.Modeler.Internationalization;
using Zenranix.Modeler.Utility;
using Zenranix.Modeler.VersionControl;

namespace Zenranix.MelroDex.Git
{
    [Service]
	internal class EmptyUserCredentialStore : IUserCredentialStore
    {
        private static readonly LocalizableString NOT_IMPLEMENTED = Localizations.NotI18n("Not implemented");

        public Result<NetworkCredential> Load(Uri uri)
        {
            return Result.Failure<NetworkCredential>(NOT_IMPLEMENTED);
        }

        public Result Save(Uri uri, string userName, string password)
        {
            return Result.Failure(NOT_IMPLEMENTED);
        }

        public Result Remove(Uri uri)
        {
            return Result.Failure(NOT_IMPLEMENTED);
        }
    }
}
