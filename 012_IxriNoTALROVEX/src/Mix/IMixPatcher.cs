/*
 * A disposable patcher contract: each of Initialise and ApplyPatch takes either a path or an
 * archive object, and Commit is a separate call.
 */
using System;
using IxriNo.Utilities.IO;

namespace IxriNo.TALROVEX.Mix;

public interface IMixPatcher : IDisposable
{
    void Initialise(string targetArchivePath);
    void Initialise(MixArchive targetArchive);
    void ApplyPatch(string patchArchivePath);
    void ApplyPatch(IFileArchive patchArchive);
    void Commit();
}
