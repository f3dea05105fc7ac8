/*
 * Reads and removes private values stored in the modeler settings of each version. Each version's
 * settings map file paths to a dictionary of keys. These are flattened into PrivateValue triples
 * of path, version and key. Show and Parse convert between a triple and text, and Delete groups
 * triples by version, removes the keys, and saves each affected version's settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenranix.Modeler.Core;
using Zenranix.Modeler.Main;
using Zenranix.Modeler.Utility;

namespace Zenranix.MelroDex.PrivateValues;

[Service]
internal class PrivateValuesManager : IPrivateValuesManager
{
    private readonly IModelerSettingsManager modelerSettingsManager;

    public PrivateValuesManager(IModelerSettingsManager modelerSettingsManager)
    {
        this.modelerSettingsManager = modelerSettingsManager;
    }

    /// <summary>
    /// Fields are separated by tabs. Parse splits on any whitespace, so a path that contains runs
    /// of spaces or tabs comes back joined by single spaces.
    /// </summary>
    internal static string Show(PrivateValue value)
        => value.Path + '\t' + value.Version + '\t' + value.Key;

    internal static PrivateValue Parse(string input)
    {
        // Empty entries are dropped, so repeated separators count as one.
        var parts = input.Split([' ', '\t', '\n', '\r'], StringSplitOptions.RemoveEmptyEntries);

        // Fewer than three tokens cannot give a path, a version and a key.
        if (parts.Length < 3) return null;

        // Everything except the last two tokens forms the path. For example, "a b 1.0 k" gives
        // path "a b", version "1.0" and key "k".
        var path = string.Join(" ", parts.Take(parts.Length - 2));
        var version = parts[^2];
        var key = parts[^1];

        return new PrivateValue(path, version, key);
    }

    /// <summary>
    /// Item1 of each settings tuple is the version and Item2 is the settings object. The method
    /// yields one triple for every key of every file path of every version.
    /// </summary>
    public IEnumerable<PrivateValue> RetrieveAll()
    {
        return
            modelerSettingsManager.RetrieveAllSettings()
                .SelectMany(
                    versionSettings => versionSettings.Item2.GetSecretsByFilePath,
                    (versionSettings, fileSecrets) => new { versionSettings, fileSecrets }
                )
                .SelectMany(
                    versionAndFileSecrets => versionAndFileSecrets.fileSecrets.Value.Keys,
                    (versionAndFileSecrets, key) => new PrivateValue(versionAndFileSecrets.fileSecrets.Key, versionAndFileSecrets.versionSettings.Item1, key)
                );
    }

    /// <summary>
    /// The count includes only keys that were actually removed. Triples whose version, path or key
    /// is absent add nothing.
    /// </summary>
    public int Delete(IEnumerable<PrivateValue> privateValues)
    {
        var count = 0;
        var settingsForVersions =
            modelerSettingsManager.RetrieveAllSettings()
                .ToDictionary(v => v.Item1, v => v.Item2);
        foreach (var group in privateValues.GroupBy(p => p.Version))
        {
            if (settingsForVersions.TryGetValue(group.Key, out var modelerSettings))
            {
                var secretsByFilePath = modelerSettings.GetSecretsByFilePath;
                foreach (var privateValue in group)
                {
                    if (secretsByFilePath.TryGetValue(privateValue.Path, out var secrets))
                    {
                        // A null secrets dictionary counts as no removal.
                        if (secrets?.Remove(privateValue.Key) == true)
                        {
                            count++;
                        }
                    }
                }

                // Settings are saved once per version found, even if none of its keys were
                // removed.
                modelerSettingsManager.Save(group.Key, modelerSettings);
            }
        }

        return count;
    }
}
