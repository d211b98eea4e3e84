/*
 * Extracts the module version id of a managed assembly by walking its on-disk PE image, and falls
 * back to loading the assembly through reflection when the walk yields nothing.
 * GetMVIDFromPEMetadata follows a chain of offsets. The DOS header gives the position of the PE
 * signature, and the COFF and optional headers lead to the CLI data directory. The section table
 * turns that RVA into a file offset, and the CLI header points to the metadata root, whose stream
 * headers locate the #GUID heap. Each failed structural check returns Guid.Empty instead of
 * throwing, and the nested constant classes hold the sizes and signatures the walk relies on.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace EvneVex.Utility
{
    public static class PEUtilities
    {
        /// <summary>
        /// Tries the file read first; only when it returns Guid.Empty is the assembly passed to
        /// ReflectionUtilities.ProcessAssembly with a callback that reads
        /// ManifestModule.ModuleVersionId. Errors raised while opening the file in the first step
        /// propagate and skip the fallback.
        /// </summary>
        public static Guid GetModuleVersionId(string assemblyFilePath)
        {
            Guid mvid = GetMVIDFromPEMetadata(assemblyFilePath);

            if (mvid == Guid.Empty)
            {
                object mvidObject = ReflectionUtilities.ProcessAssembly(assemblyFilePath,
                    (string asmFilePath, Assembly asm, object args) =>
                    {
                        return asm.ManifestModule.ModuleVersionId;
                    },
                    null, false);

                // Any result that is not a Guid, including null, leaves the id empty.
                if (mvidObject is Guid)
                {
                    mvid = (Guid)mvidObject;
                }
            }

            return mvid;
        }

        /// <summary>
        /// Reads the MVID from the PE metadata of an assembly file.
        /// </summary>
        /// <param name="assemblyFilePath">The assembly file path.</param>
        /// <returns>The extracted MVID, or empty if not able to read it.</returns>
        private static Guid GetMVIDFromPEMetadata(string assemblyFilePath)
        {
            Guid guid = Guid.Empty;

            // The using block disposes the reader on every return path, including the early
            // Guid.Empty returns.
            using (BinaryReader binaryReader = new BinaryReader(File.OpenRead(assemblyFilePath)))
            {
                if (!ReadAndVerify(binaryReader, DOSFileHeader.FileOffset, DOSFileHeader.MZSignature))
                {
                    return guid;
                }

                // The four bytes at this DOS header position hold the file offset of the PE
                // signature.
                binaryReader.BaseStream.Position = DOSFileHeader.FileOffsetOfPESignature;
                int offset = binaryReader.ReadInt32();
                // ReadAndVerify leaves the stream just after the signature, so the next read
                // starts at the machine field of the COFF header.
                if (!ReadAndVerify(binaryReader, offset, PEFileHeader.PESignature))
                {
                    return guid;
                }

                var coffHeader = binaryReader.ReadUInt16();
                if (coffHeader != PEFileHeader.MachineCode32
                    && coffHeader != PEFileHeader.MachineCode64)
                {
                    return guid;
                }

                // The machine type decides which optional header layout is assumed below.
                bool is64 = coffHeader == PEFileHeader.MachineCode64;

                // Read Number of Sections
                var numberOfSections = binaryReader.ReadUInt16();

                // Skip to the Optional Header magic
                binaryReader.BaseStream.Position += 16;

                // Read the Optional Header magic
                var optionalHeaderSize = binaryReader.ReadUInt16();
                // The 16 bytes skipped before this read cover the COFF TimeDateStamp,
                // PointerToSymbolTable, NumberOfSymbols, SizeOfOptionalHeader and Characteristics
                // fields, so optionalHeaderSize holds the optional header magic.
                if (optionalHeaderSize != PEFileHeader.Magic32
                    && optionalHeaderSize != PEFileHeader.Magic64)
                {
                    return guid;
                }

                // A 64-bit machine must carry the 64-bit magic. The position computed next is
                // relative to just after the magic: for PE32 it is 28 - 2 + 68 + 112 = 206 bytes
                // and for PE32+ 24 - 2 + 88 + 112 = 222 bytes, landing on the CLI data directory
                // entry.
                if (is64 && optionalHeaderSize != PEFileHeader.Magic64)
                {
                    return guid;
                }

                // Determine where to read the CLI Data Directory offset.
                long cliDataOffsetPosition = (is64 ? PEOptionalHeader.SizeOfOptionalHeaderStandardFields64
                    : PEOptionalHeader.SizeOfOptionalHeaderStandardFields32) - sizeof(UInt16);

                // NT-specific fields are slightly different in 32-bit and 64-bit
                cliDataOffsetPosition += is64 ? PEOptionalHeader.SizeOfOptionalHeaderNTSpecificFields64
                    : PEOptionalHeader.SizeOfOptionalHeaderNTSpecificFields32;

                // Skip past the data directory entries of other types until the CLI Data Directory.
                cliDataOffsetPosition += PEOptionalHeader.OffsetToCLIDataDirectory;

                // Skip to the CLI Data Directory offset.
                binaryReader.BaseStream.Position += cliDataOffsetPosition;

                // Capture the CLI Data Directory RVA
                uint cliDataRVA = binaryReader.ReadUInt32();
                binaryReader.ReadUInt32(); // size, not used here, but is present in file format

                // Can opt-out early if there's no CLI Data.
                if (cliDataRVA == 0)
                {
                    return guid;
                }

                binaryReader.ReadUInt64(); // reserved data directory entry

                // Capture the file offset of the section that contains the CLI Data (it will usually be .text section)
                List<SectionHeader> sectionHeaders = new List<SectionHeader>();
                // Reading the section table right after the reserved entry relies on the optional
                // header ending after 16 data directory entries; each SectionHeader.Read consumes
                // 40 bytes.
                for (int i = 0; i < numberOfSections; ++i)
                {
                    sectionHeaders.Add(SectionHeader.Read(binaryReader));
                }

                // Single throws InvalidOperationException when no section, or more than one,
                // covers the RVA; that exception is not caught here.
                var sectionContainingCLIHeader = FindContainingSection(sectionHeaders, cliDataRVA);
                uint cliDirectoryOffset = ConvertRVAToFileOffset(sectionContainingCLIHeader, cliDataRVA);

                // Skip to the CLI data.
                binaryReader.BaseStream.Position = cliDirectoryOffset;

                // Skip over the CLIHeader cb, MajorVersion, and MinorVersion
                binaryReader.ReadInt32();
                binaryReader.ReadUInt16();
                binaryReader.ReadUInt16();

                uint metadataRVA = binaryReader.ReadUInt32();
                binaryReader.ReadUInt32(); // Size, not used

                // The metadata RVA is converted using the section that holds the CLI header, so
                // the metadata is expected to lie in that same section.
                uint metadataOffset = ConvertRVAToFileOffset(sectionContainingCLIHeader, metadataRVA);

                binaryReader.BaseStream.Position = metadataOffset;

                // Verify "magic word"
                byte[] signature = binaryReader.ReadBytes(MetadataRoot.Signature.Length);
                // ReadBytes returns fewer bytes at end of file, and a short array also fails this
                // comparison.
                if (!signature.SequenceEqual(MetadataRoot.Signature))
                {
                    return guid;
                }

                binaryReader.ReadUInt16(); //MajorVersion
                binaryReader.ReadUInt16(); //MinorVersion
                binaryReader.ReadUInt32(); //Reserved

                // The version string length is stored explicitly, so the string is skipped as a
                // raw byte count.
                uint metadataLength = binaryReader.ReadUInt32();
                binaryReader.ReadBytes((int)metadataLength); // Version, not used

                binaryReader.ReadUInt16(); // Flags, reserved
                // Number of stream headers that follow; each one has an offset relative to the
                // metadata root, a size and a null-terminated name.
                ushort streams = binaryReader.ReadUInt16();

                uint guidStreamOffset = 0;
                uint tableStreamOffset = 0;

                for (int i = 0; i < streams; ++i)
                {
                    uint streamOffset = binaryReader.ReadUInt32();
                    binaryReader.ReadUInt32(); // Size, not used
                    StringBuilder streamNameBuilder = new StringBuilder();
                    bool stringTerminatorReached = false;

                    while (!stringTerminatorReached)
                    {
                        // ReadChar decodes with the reader's default UTF-8 encoding, which reads
                        // ASCII stream names byte for byte.
                        char nameChar = binaryReader.ReadChar();
                        stringTerminatorReached = nameChar == '\0';
                        if (!stringTerminatorReached)
                        {
                            streamNameBuilder.Append(nameChar);
                        }
                    }

                    // Stream names are padded to a four-byte boundary, so the next header starts
                    // at the aligned position; for example, position 13 becomes 16.
                    binaryReader.BaseStream.Position = Align(binaryReader.BaseStream.Position, 4);

                    switch (streamNameBuilder.ToString())
                    {
                        case "#GUID":
                            {
                                // Stream offsets are relative to the metadata root, so the file
                                // offset is the root's offset plus this value.
                                guidStreamOffset = metadataOffset + streamOffset;
                                break;
                            }

                        case "#~":
                            {
                                tableStreamOffset = metadataOffset + streamOffset;
                                break;
                            }

                        default:
                            {
                                // Other streams are ignored; continue only moves on to the next
                                // header.
                                continue;
                            }
                    }
                }

                // Ignore it if the file appears not to be properly formed.
                if (tableStreamOffset == 0 || guidStreamOffset == 0 || tableStreamOffset == metadataOffset || guidStreamOffset == metadataOffset)
                {
                    return guid;
                }

                // The #~ offset only feeds the well-formedness check above; the result is built
                // from the first 16 bytes of the #GUID heap.
                binaryReader.BaseStream.Position = guidStreamOffset;

                guid = new Guid(binaryReader.ReadBytes(16));
            }

            return guid;
        }

        /// <summary>
        /// Fixed positions in the DOS header at the start of a PE file.
        /// </summary>
        private static class DOSFileHeader
        {
            internal const long FileOffset = 0;
            /// <summary>
            /// Location of the 32-bit file offset to the PE signature.
            /// </summary>
            internal const long FileOffsetOfPESignature = 0x3C;
            internal readonly static byte[] MZSignature = { 0x4D, 0x5A }; // MZ
        }

        /// <summary>
        /// Machine types and optional header magic values that the walk accepts.
        /// </summary>
        private static class PEFileHeader
        {
            internal const ulong MachineCode32 = 0x014C;
            internal const ulong MachineCode64 = 0x8664;
            internal const long SizeOfPEHeader = 20;
            internal readonly static byte[] PESignature = { 0x50, 0x45, 0x00, 0x00 }; // PE\0\0
            internal const ulong Magic32 = 0x010B;
            internal const ulong Magic64 = 0x020B;
        }

        /// <summary>
        /// Byte sizes of parts of the optional header. The standard fields differ by the 4-byte
        /// BaseOfData field, which only PE32 has. The NT-specific fields are 20 bytes longer in
        /// PE32+ because ImageBase and the four stack and heap sizes widen to 8 bytes. 112 is 14
        /// data directory entries of 8 bytes, so the CLI entry is the 15th.
        /// </summary>
        private static class PEOptionalHeader
        {
            internal const long SizeOfOptionalHeaderStandardFields32 = 28;
            internal const long SizeOfOptionalHeaderStandardFields64 = 24;
            internal const long SizeOfOptionalHeaderNTSpecificFields32 = 68;
            internal const long SizeOfOptionalHeaderNTSpecificFields64 = 88;
            internal const long OffsetToCLIDataDirectory = 112;
        }

        private static class MetadataRoot
        {
            internal readonly static byte[] Signature = { 0x42, 0x53, 0x4A, 0x42 }; // BSJB
        }

        /// <summary>
        /// One 40-byte section table entry; Read consumes exactly that many bytes, in file order.
        /// </summary>
        private class SectionHeader
        {
            internal static SectionHeader Read(BinaryReader reader)
            {
                byte[] name = reader.ReadBytes(8);
                uint virtualSize = reader.ReadUInt32();
                uint virtualAddress = reader.ReadUInt32();
                uint sizeOfRawData = reader.ReadUInt32();
                uint pointerToRawData = reader.ReadUInt32();
                uint pointerToRelocations = reader.ReadUInt32();
                uint pointerToLineNumbers = reader.ReadUInt32();
                ushort numberOfRelocations = reader.ReadUInt16();
                ushort numberOfLineNumbers = reader.ReadUInt16();
                uint characteristics = reader.ReadUInt32();

                // Name keeps any trailing null padding from its 8 bytes.
                return new SectionHeader()
                {
                    Name = Encoding.ASCII.GetString(name),
                    VirtualSize = virtualSize,
                    VirtualAddress = virtualAddress,
                    SizeOfRawData = sizeOfRawData,
                    PointerToRawData = pointerToRawData,
                    PointerToRelocations = pointerToRelocations,
                    PointerToLineNumbers = pointerToLineNumbers,
                    NumberOfRelocations = numberOfRelocations,
                    NumberOfLineNumbers = numberOfLineNumbers,
                    Characteristics = characteristics,
                };
            }

            internal string Name { get; private set; }
            internal uint VirtualSize { get; private set; }
            internal uint VirtualAddress { get; private set; }
            internal uint SizeOfRawData { get; private set; }
            internal uint PointerToRawData { get; private set; }
            internal uint PointerToRelocations { get; private set; }
            internal uint PointerToLineNumbers { get; private set; }
            internal ushort NumberOfRelocations { get; private set; }
            internal ushort NumberOfLineNumbers { get; private set; }
            internal uint Characteristics { get; private set; }
        }

        /// <summary>
        /// Picks the section whose range [VirtualAddress, VirtualAddress + VirtualSize) holds the
        /// RVA.
        /// </summary>
        private static SectionHeader FindContainingSection(IEnumerable<SectionHeader> sectionHeaders, uint rva)
        {
            return sectionHeaders.Single(h => rva >= h.VirtualAddress && rva < (h.VirtualAddress + h.VirtualSize));
        }

        // Adapted from Section 1.54 of ECMA-335 6th edition.
        private static uint ConvertRVAToFileOffset(SectionHeader sectionContainingCLIHeader, uint rva)
        {
            // Example: VirtualAddress 0x2000, PointerToRawData 0x200 and RVA 0x2048 give 0x48 into
            // the section and a file offset of 0x248.
            uint offsetIntoSection = rva - sectionContainingCLIHeader.VirtualAddress;
            return sectionContainingCLIHeader.PointerToRawData + offsetIntoSection;
        }

        /// <summary>
        /// Rounds up to the next multiple of alignment, which must be a power of two for the mask
        /// to work. For 13 with alignment 4, 13 &amp; 3 = 1 extra byte, so 3 is added to reach 16;
        /// 12 stays 12.
        /// </summary>
        private static long Align(long offset, uint alignment)
        {
            long extraBytes = offset & (alignment - 1);
            if (extraBytes != 0)
            {
                offset += (alignment - extraBytes);
            }

            return offset;
        }

        /// <summary>
        /// Seeks to an absolute offset and compares the next bytes with the expected ones, leaving
        /// the stream just past them; a short read at end of file yields false.
        /// </summary>
        private static bool ReadAndVerify(BinaryReader reader, long fileOffset, params byte[] bytes)
        {
            reader.BaseStream.Position = fileOffset;
            return reader.ReadBytes(bytes.Length).SequenceEqual(bytes);
        }
    }
}

#pragma warning restore 1591
