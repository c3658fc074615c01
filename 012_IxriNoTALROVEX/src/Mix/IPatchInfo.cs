/*
 * Internal read-only view of two string lists: the files to remove and the updated files.
 */
using System.Collections.Generic;

namespace IxriNo.TALROVEX.Mix;

internal interface IPatchInfo
{
    IReadOnlyList<string> FilesToRemove { get; }
    IReadOnlyList<string> UpdatedFiles { get; }
}
