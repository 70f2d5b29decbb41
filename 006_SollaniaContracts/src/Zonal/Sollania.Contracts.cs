/*
 * Immutable per-time-step snapshots of the thermal model: one for a stage or node, one for a
 * stage's power balance, one for a zone, and one for the envelope. A stage or zone snapshot
 * records the hot gas stream going in and out, a power balance, the clamps that were applied, and
 * substep and iteration counters. All members are required init-only properties, so each snapshot
 * is filled in once when it is built. The records only hold values; they compute nothing and check
 * no ranges.
 */
namespace Sollania.Contracts.Zonal
{
    /// <summary>
    /// Таймовый срез тепловой ступени/узла.
    /// </summary>
    public sealed record ThermalStageSnapshot
    {
        /// <summary>
        /// Because the record is sealed, its value equality compares this id and every other
        /// property.
        /// </summary>
        public required Sollania.Contracts.Thermal.ThermalStageId StageId
        {
            get;
            init;
        }

        /// <summary>
        /// Uses the same stream type as GasOut, so the inlet and outlet can be compared field by
        /// field.
        /// </summary>
        public required Sollania.Contracts.Zonal.HotGasStreamSnapshot GasIn
        {
            get;
            init;
        }

        public required Sollania.Contracts.Zonal.HotGasStreamSnapshot GasOut
        {
            get;
            init;
        }

        /// <summary>
        /// Uses the stage balance type from this namespace, while the zone snapshot uses the shared
        /// thermal balance type.
        /// </summary>
        public required Sollania.Contracts.Zonal.ThermalStagePowerBalanceSnapshot Balance
        {
            get;
            init;
        }

        /// <summary>
        /// Equality on ImmutableArray compares the underlying array reference, so two snapshots
        /// whose clamp lists have equal contents in different arrays are not equal. Required forces
        /// an assignment, but a default array can still be passed, and it throws when enumerated.
        /// </summary>
        public required System.Collections.Immutable.ImmutableArray<Sollania.Contracts.Thermal.ThermalClamp> Clamps
        {
            get;
            init;
        }

        /// <summary>
        /// Nothing here stops a negative or zero count.
        /// </summary>
        public required System.Int32 InternalSubstepCount
        {
            get;
            init;
        }

        public required System.Int32 InternalIterationCount
        {
            get;
            init;
        }
    }

    /// <summary>
    /// Таймовый снимок баланса мощности для узла/ступени.
    /// </summary>
    public sealed record ThermalStagePowerBalanceSnapshot
    {
        /// <summary>
        /// Every power term is a plain double in kilowatts, and NaN or infinity is not rejected.
        /// </summary>
        public required System.Double InputPowerKw
        {
            get;
            init;
        }

        public required System.Double UsefulTransferredPowerKw
        {
            get;
            init;
        }

        public required System.Double EnvironmentLossKw
        {
            get;
            init;
        }

        public required System.Double StorageRateKw
        {
            get;
            init;
        }

        public required System.Double DownstreamPowerKw
        {
            get;
            init;
        }

        /// <summary>
        /// The residual is stored as given and is not derived from the power terms above.
        /// </summary>
        public required Sollania.Contracts.Thermal.ThermalResidual Residual
        {
            get;
            init;
        }
    }

    /// <summary>
    /// Таймовый срез тепловой зоны.
    /// </summary>
    public sealed record ThermalZoneSnapshot
    {
        public required Sollania.Contracts.Thermal.ThermalZoneId ZoneId
        {
            get;
            init;
        }

        public required Sollania.Contracts.Zonal.HotGasStreamSnapshot GasIn
        {
            get;
            init;
        }

        public required Sollania.Contracts.Zonal.HotGasStreamSnapshot GasOut
        {
            get;
            init;
        }

        public required Sollania.Contracts.Thermal.ThermalPowerBalance Balance
        {
            get;
            init;
        }

        /// <summary>
        /// Only zones carry comparable fractions.
        /// </summary>
        public required Sollania.Contracts.Zonal.ThermalComparableFractionsSnapshot ComparableFractions
        {
            get;
            init;
        }

        public required System.Collections.Immutable.ImmutableArray<Sollania.Contracts.Thermal.ThermalClamp> Clamps
        {
            get;
            init;
        }

        public required System.Int32 InternalSubstepCount
        {
            get;
            init;
        }

        public required System.Int32 InternalIterationCount
        {
            get;
            init;
        }
    }

    /// <summary>
    /// Таймовый срез тепловой оболочки.
    /// </summary>
    public sealed record ThermalEnvelopeSnapshot
    {
        /// <summary>
        /// Wraps a node snapshot instead of inlet and outlet gas streams.
        /// </summary>
        public required Sollania.Contracts.Zonal.ThermalNodeSnapshot Node
        {
            get;
            init;
        }

        public required System.Double InputPowerKw
        {
            get;
            init;
        }

        public required System.Double EnvironmentLossKw
        {
            get;
            init;
        }

        public required System.Double EnvironmentHeatGainKw
        {
            get;
            init;
        }

        /// <summary>
        /// Stored on its own, not computed from the loss and gain fields.
        /// </summary>
        public required System.Double EnvironmentNetPowerKw
        {
            get;
            init;
        }

        public required System.Double StorageRateKw
        {
            get;
            init;
        }

        public required System.Double ReemittedDownstreamPowerKw
        {
            get;
            init;
        }

        public required Sollania.Contracts.Thermal.ThermalResidual Residual
        {
            get;
            init;
        }
    }
}

namespace Sollania.Contracts.Commands
{
    /// <summary>
    /// Базовый тип команд, передаваемых движку.
    /// Конкретные команды должны описывать изменения параметров без доступа к внутреннему состоянию.
    /// </summary>
    public abstract record EngineCommand
    {
    }
}
