// Builds a driver pack from a folder of SoftPaqs:
// BuildDriverPack <softPaqFolder> <osCode> <driverPackName> [Uncompressed|Zip|Cab|Wim] [archiveFile]
using System;
using IXVEVO.Manageability.Core.DriverPack;

// Parses the arguments, builds a driver pack from the SoftPaq folder and prints the result and
// output paths; too few arguments print usage and return 2.
if (args.Length < 3)
{
    Console.Error.WriteLine("Usage: BuildDriverPack <softPaqFolder> <osCode> <driverPackName> [Uncompressed|Zip|Cab|Wim] [archiveFile]");
    return 2;
}

// The format name matches regardless of case, so "zip" works; an unknown name throws.
var format = args.Length > 3 ? Enum.Parse<CompressionFormat>(args[3], true) : CompressionFormat.Uncompressed;
var build = new DriverPackBuild(args[0], args[1], args[2], format, args.Length > 4 ? args[4] : "");
Console.WriteLine("Build result: " + build.Build());
Console.WriteLine("Driver pack: " + build.DriverPackContentPath);
// The archive path is printed only for compressed formats.
if (format != CompressionFormat.Uncompressed)
{
    Console.WriteLine("Archive: " + build.TargetArchive);
}

return 0;
