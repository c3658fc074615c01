/*
 * Parses the binary patch list: a 32-bit entry count, then for each entry an instruction byte, a
 * one-byte name length and that many name bytes, with trailing zero bytes trimmed. Add and update
 * both go to the updated list and delete goes to the removed list. Any other instruction is
 * skipped after its name has been read.
 */
using System.Collections.Generic;
using System.IO;
using IxriNo.Utilities;

namespace IxriNo.TALROVEX.Mix
{
    internal static class PatchInfoDtoV1
    {
        private const byte cInstructionDelete = 0x2;
        private const byte cInstructionUpdate = 0x3;
        private const byte cInstructionAdd = 0x4;

        public static PatchInfoDtoV2 Parse(Stream s)
        {
            var removedFiles = new List<string>();
            var updatedFiles = new List<string>();

            int patchEntryCount = StreamIO.ReadInt32(s);

            for (int i = 0; i < patchEntryCount; i++)
            {
                var instruction = StreamIO.ReadUInt8(s);
                var filename = StreamIO.ReadString(s, StreamIO.ReadUInt8(s)).TrimEnd('\0');

                switch (instruction)
                {
                    case cInstructionAdd:
                    case cInstructionUpdate:
                        updatedFiles.Add(filename);
                        break;

                    case cInstructionDelete:
                        removedFiles.Add(filename);
                        break;
                }
            }

            return new PatchInfoDtoV2(removedFiles, updatedFiles);
        }
    }
}
