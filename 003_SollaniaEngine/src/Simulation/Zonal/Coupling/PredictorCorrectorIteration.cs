namespace Sollania.Engine.Simulation.Zonal.Coupling;

/// <summary>One nonlinear predictor-corrector iteration at a loop operating pressure.</summary>
public sealed record PredictorCorrectorIteration
{
    /// <summary>
    /// Constructor is internal so iteration records are only produced by the solver, keeping
    /// residuals and flags consistent with the flows they describe.
    /// </summary>
    internal PredictorCorrectorIteration(
        int iterationNumber,
        double assumedSteamFlowKgPerSecond,
        double correctedSteamFlowKgPerSecond,
        double totalEvaporationPowerKw,
        double targetLatentPowerKw,
        double steamFlowResidualKgPerSecond,
        double latentPowerResidualKw,
        double relativeSteamFlowError,
        double relativePowerError,
        bool headerDemandLimited,
        bool converged)
    {
        // Plain field copy with no validation; residuals and errors are stored exactly as the
        // solver computed them, so a record can hold NaN or negative values if the solver produced
        // them.
        IterationNumber = iterationNumber;
        AssumedSteamFlowKgPerSecond = assumedSteamFlowKgPerSecond;
        CorrectedSteamFlowKgPerSecond = correctedSteamFlowKgPerSecond;
        TotalEvaporationPowerKw = totalEvaporationPowerKw;
        TargetLatentPowerKw = targetLatentPowerKw;
        SteamFlowResidualKgPerSecond = steamFlowResidualKgPerSecond;
        LatentPowerResidualKw = latentPowerResidualKw;
        RelativeSteamFlowError = relativeSteamFlowError;
        RelativePowerError = relativePowerError;
        // Header limiting and convergence are independent flags; an iteration can be both limited
        // by the zero floor and converged.
        HeaderDemandLimited = headerDemandLimited;
        Converged = converged;
    }

    /// <summary>One-based nonlinear iteration index.</summary>
    public int IterationNumber { get; }

    /// <summary>Steam flow supplied to the iteration.</summary>
    public double AssumedSteamFlowKgPerSecond { get; }

    /// <summary>Ideal steam flow after applying the bounded predictor-corrector update.</summary>
    public double CorrectedSteamFlowKgPerSecond { get; }

    /// <summary>Evaporation power assumed by the iteration, normally equal to <see cref="TargetLatentPowerKw"/>.</summary>
    public double TotalEvaporationPowerKw { get; }

    /// <summary>Stored-energy-derived latent power target.</summary>
    public double TargetLatentPowerKw { get; }

    /// <summary>Difference between corrected and assumed steam flow.</summary>
    public double SteamFlowResidualKgPerSecond { get; }

    /// <summary>Difference between target and assumed latent power.</summary>
    public double LatentPowerResidualKw { get; }

    /// <summary>Dimensionless steam-flow error.</summary>
    public double RelativeSteamFlowError { get; }

    /// <summary>Dimensionless power error.</summary>
    public double RelativePowerError { get; }

    /// <summary>True when the zero header-flow floor was applied.</summary>
    public bool HeaderDemandLimited { get; }

    /// <summary>True when the predicted steam-flow and power errors are within tolerance.</summary>
    public bool Converged { get; }
}
