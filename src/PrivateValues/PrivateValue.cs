namespace Zenranix.MelroDex.PrivateValues;

/// <summary>A private value of an app (its path) stored by a Studio Pro version under a key.</summary>
public record PrivateValue(string Path, string Version, string Key);
