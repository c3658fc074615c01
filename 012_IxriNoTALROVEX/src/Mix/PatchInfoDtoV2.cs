/*
 * Holds the removed and updated file names of a patch and maps them to the JSON properties
 * removedFiles and updatedFiles. Both lists start empty, so a JSON document missing either
 * property yields an empty list. Every assignment copies the given names into a new list.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace IxriNo.TALROVEX.Mix
{
    internal class PatchInfoDtoV2 : IPatchInfo
    {
        private IReadOnlyList<string> mFilesToRemove = Array.Empty<string>();
        private IReadOnlyList<string> mUpdatedFiles = Array.Empty<string>();

        public PatchInfoDtoV2()
        {
        }

        public PatchInfoDtoV2(IEnumerable<string> removedFiles, IEnumerable<string> updatedFiles)
        {
            mFilesToRemove = new List<string>(removedFiles);
            mUpdatedFiles = new List<string>(updatedFiles);
        }

        [JsonPropertyName("removedFiles")]
        public IReadOnlyList<string> FilesToRemove
        {
            get => mFilesToRemove;
            set => mFilesToRemove = new List<string>(value);
        }

        [JsonPropertyName("updatedFiles")]
        public IReadOnlyList<string> UpdatedFiles
        {
            get => mUpdatedFiles;
            set => mUpdatedFiles = new List<string>(value);
        }
    }
}
