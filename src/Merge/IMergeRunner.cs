/*
 * Defines MergeCode, named integer outcomes from Success 0 to Exception 129.
 */
using System;
using Zenranix.Modeler.VersionControl.Api;
using Zenranix.MelroDex.Logging;
using Zenranix.MelroDex.Merge.Interfaces;

namespace Zenranix.MelroDex.Merge
{
    public enum MergeCode
    {
        Success = 0,
        Conflict = 2,
        UnsupportedVersion = 4,
        Exception = 129,
    }
}
