/*
 * Gathers a reported engine fault, the last published simulation snapshot, the operational and
 * zonal configurations, and descriptions of the runtime and host into one record, and writes it as
 * indented JSON to a new file. Write validates its arguments, creates the target directory if
 * needed, and builds a unique file name. It then serializes the record through
 * SimulationSnapshotJsonConverter into a memory buffer, hands the text to SupportClass for
 * writing, and returns the file's full path.
 */
using System.Reflection;
using System.Buffers;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using Sollania.Contracts.Snapshots;
using Sollania.Contracts.Zonal;
using Sollania.Mcp;

namespace Sollania;

/// <summary>Durable, explicitly finite(UTF-8 BOM/CRLF) snapshot of typed engine state and all inputs sufficient for independent reproduction.</summary>
public sealed class EngineFaultFileDocument
{
    public string Schema { get; init; } = "Sollania.EngineFaultLog/1.0";
    public required DateTime RecordedAtUtc { get; init; }
    public required string ApplicationVersion { get; init; }
    public required string RuntimeDescription { get; init; }
    public required string OperatingSystemDescription { get; init; }
    public required string ProcessArchitecture { get; init; }
    public required string ApplicationBaseDirectory { get; init; }
    public required EngineFaultSnapshot Fault { get; init; }
    public required SimulationSnapshot LastPublishedSnapshot { get; init; }
    public required Configuration OperationalConfiguration { get; init; }
    public required ZonalPlantConfiguration ZonalConfiguration { get; init; }
}

/// <summary>Owns collision-resistant fault-file naming and fully flushed creation of each file.</summary>
public static class EngineFaultFileLogger
{
    public static string Write(string directory, EngineFaultSnapshot fault, SimulationSnapshot lastPublishedSnapshot,
        Configuration operationalConfiguration, ZonalPlantConfiguration zonalConfiguration, DateTime? recordedAtUtc = null)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(directory);
        ArgumentNullException.ThrowIfNull(fault);
        ArgumentNullException.ThrowIfNull(lastPublishedSnapshot);
        ArgumentNullException.ThrowIfNull(operationalConfiguration);
        ArgumentNullException.ThrowIfNull(zonalConfiguration);
        var fullDirectory = Path.GetFullPath(directory);
        Directory.CreateDirectory(fullDirectory);
        // SpecifyKind only relabels the value and does not convert it, so a local-time argument
        // keeps its clock digits and is stamped as UTC.
        var timeUtc = DateTime.SpecifyKind(recordedAtUtc ?? DateTime.UtcNow, DateTimeKind.Utc);
        // StepIndex 42 formats as "0000000042", and the ":N" GUID adds 32 hex digits without
        // hyphens, so two faults at the same millisecond and step still get distinct names.
        var fileName =
            $"Sollania-Fault-{timeUtc:yyyyMMddTHHmmssfffZ}-step-{fault.StepIndex:D10}-{Guid.NewGuid():N}.log.json";
        var path = Path.Combine(fullDirectory, fileName);
        var document = new EngineFaultFileDocument
        {
            RecordedAtUtc = timeUtc,
            ApplicationVersion = typeof(EngineFaultFileLogger).Assembly.GetName().Version?.ToString() ?? "unknown",
            RuntimeDescription = RuntimeInformation.FrameworkDescription,
            OperatingSystemDescription = RuntimeInformation.OSDescription,
            ProcessArchitecture = RuntimeInformation.ProcessArchitecture.ToString(),
            ApplicationBaseDirectory = AppContext.BaseDirectory,
            Fault = fault,
            LastPublishedSnapshot = lastPublishedSnapshot,
            OperationalConfiguration = operationalConfiguration.Clone(),
            ZonalConfiguration = zonalConfiguration,
        };
        var options = new JsonSerializerOptions { WriteIndented = true };
        var buffer = new ArrayBufferWriter<byte>();
        // The using block disposes, and so flushes, the writer before WrittenSpan is read below;
        // reading the span inside the block could miss bytes still held by the writer.
        using (var writer = new Utf8JsonWriter(buffer, new JsonWriterOptions { Indented = true }))
        {
            SimulationSnapshotJsonConverter.WriteFiniteValue(writer, document, options);
        }

        var json = Encoding.UTF8.GetString(buffer.WrittenSpan);
        // The trailing Environment.NewLine makes the file end with a line break after the closing
        // brace.
        SupportClass.WriteUtf8BomCrLfText(path, json + Environment.NewLine);
        return path;
    }
}
