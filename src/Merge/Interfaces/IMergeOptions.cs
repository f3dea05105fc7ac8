/*
 * File paths of the three sides of a three-way merge, base, mine and theirs, plus a verbose flag.
 */
namespace Zenranix.MelroDex.Merge.Interfaces
{
    public interface IMergeOptions
    {
        string FilePathBase { get; set; }

        string FilePathMine { get; set; }

        string FilePathTheirs { get; set; }

        bool Verbose { get; set; }
    }
}
