namespace Sollania.Engine.Simulation.Zonal.Feedwater;

/// <summary>
/// Complete exogenous input for one feedwater manifold step.
/// </summary>
public readonly struct FeedwaterManifoldInput : IEquatable<FeedwaterManifoldInput>
    {
    /// <summary>
    /// Initializes an exact feedwater manifold input.
    /// </summary>
    public FeedwaterManifoldInput(
        double StepSeconds,
        bool PumpEnabled,
        double FeedwaterOpening,
        double DrumPressureKpaAbsolute,
        bool SprayEnabled,
        double SprayOpening,
        double SteamPressureKpaAbsolute,
        FeedwaterSourceBoundary Source)
        {
        // The constructor stores values exactly as given and checks nothing, so range checks are
        // left to whatever code uses this input.
        this.StepSeconds = StepSeconds;
        this.PumpEnabled = PumpEnabled;
        this.FeedwaterOpening = FeedwaterOpening;
        this.DrumPressureKpaAbsolute = DrumPressureKpaAbsolute;
        this.SprayEnabled = SprayEnabled;
        this.SprayOpening = SprayOpening;
        this.SteamPressureKpaAbsolute = SteamPressureKpaAbsolute;
        this.Source = Source;
        }


    /// <summary>
    /// Gets the forward-Euler duration in seconds.
    /// </summary>
    public double StepSeconds { get; init; }

    /// <summary>
    /// Gets whether the booster allows feedwater progression.
    /// </summary>
    public bool PumpEnabled { get; init; }

    /// <summary>
    /// Gets the feedwater valve setpoint.
    /// </summary>
    public double FeedwaterOpening { get; init; }

    /// <summary>
    /// Gets the drum receiver pressure in kPa absolute.
    /// </summary>
    public double DrumPressureKpaAbsolute { get; init; }

    /// <summary>
    /// Gets whether the spray branch is enabled.
    /// </summary>
    public bool SprayEnabled { get; init; }

    /// <summary>
    /// Gets the spray valve setpoint.
    /// </summary>
    public double SprayOpening { get; init; }

    /// <summary>
    /// Gets the steam pressure receiving spray water.
    /// </summary>
    public double SteamPressureKpaAbsolute { get; init; }

    /// <summary>
    /// Gets the admitted source boundary.
    /// </summary>
    public FeedwaterSourceBoundary Source { get; init; }


    /// <summary>
    /// Exposes the source boundary temperature in kelvin.
    /// </summary>
    public double SourceTemperatureKelvin => Source.TemperatureKelvin;

    /// <summary>
    /// The starting capacity of 173 only sizes the first buffer; longer text still grows the
    /// builder.
    /// </summary>
    public override string ToString()
        {
        var builder = new System.Text.StringBuilder(173);
        builder.Append("FeedwaterManifoldInput");
        builder.Append(" { ");
        if (PrintMembers(builder))
            builder.Append(' ');
        builder.Append('}');
        return builder.ToString();
        }
    private bool PrintMembers(System.Text.StringBuilder builder)
        {
        builder.Append("StepSeconds = ");
        builder.Append(StepSeconds.ToString());
        builder.Append(", PumpEnabled = ");
        builder.Append(PumpEnabled.ToString());
        builder.Append(", FeedwaterOpening = ");
        builder.Append(FeedwaterOpening.ToString());
        builder.Append(", DrumPressureKpaAbsolute = ");
        builder.Append(DrumPressureKpaAbsolute.ToString());
        builder.Append(", SprayEnabled = ");
        builder.Append(SprayEnabled.ToString());
        builder.Append(", SprayOpening = ");
        builder.Append(SprayOpening.ToString());
        builder.Append(", SteamPressureKpaAbsolute = ");
        builder.Append(SteamPressureKpaAbsolute.ToString());
        builder.Append(", Source = ");
        builder.Append(Source.ToString());
        // SourceTemperatureKelvin is printed even though it only reads Source, so the text shows
        // the source temperature twice.
        builder.Append(", SourceTemperatureKelvin = ");
        builder.Append(SourceTemperatureKelvin.ToString());
        return true;
        }
    /// <summary>
    /// Compares all manifold inputs for value inequality.
    /// </summary>
    public static bool operator !=(FeedwaterManifoldInput left, FeedwaterManifoldInput right)
        => !(left == right);
    /// <summary>
    /// Compares all manifold inputs for value equality.
    /// </summary>
    public static bool operator ==(FeedwaterManifoldInput left, FeedwaterManifoldInput right)
        => left.Equals(right);
    /// <summary>
    /// The hash combines the same eight fields that Equals compares, in constructor order, and
    /// leaves out the derived SourceTemperatureKelvin. The integer multiply may overflow, which in
    /// an unchecked context just wraps around.
    /// </summary>
    public override int GetHashCode() => ((((((EqualityComparer<double>.Default.GetHashCode(StepSeconds) * -1521134295 + EqualityComparer<bool>.Default.GetHashCode(PumpEnabled)) * -1521134295 + EqualityComparer<double>.Default.GetHashCode(FeedwaterOpening)) * -1521134295 + EqualityComparer<double>.Default.GetHashCode(DrumPressureKpaAbsolute)) * -1521134295 + EqualityComparer<bool>.Default.GetHashCode(SprayEnabled)) * -1521134295 + EqualityComparer<double>.Default.GetHashCode(SprayOpening)) * -1521134295 + EqualityComparer<double>.Default.GetHashCode(SteamPressureKpaAbsolute)) * -1521134295 + EqualityComparer<FeedwaterSourceBoundary>.Default.GetHashCode(Source);
    /// <summary>
    /// Compares all manifold inputs for value equality.
    /// </summary>
    public override bool Equals(object obj) => obj is FeedwaterManifoldInput other && Equals(other);
    /// <summary>
    /// Compares all manifold inputs for value equality.
    /// </summary>
    public bool Equals(FeedwaterManifoldInput other) => EqualityComparer<double>.Default.Equals(StepSeconds, other.StepSeconds) && EqualityComparer<bool>.Default.Equals(PumpEnabled, other.PumpEnabled) && EqualityComparer<double>.Default.Equals(FeedwaterOpening, other.FeedwaterOpening) && EqualityComparer<double>.Default.Equals(DrumPressureKpaAbsolute, other.DrumPressureKpaAbsolute) && EqualityComparer<bool>.Default.Equals(SprayEnabled, other.SprayEnabled) && EqualityComparer<double>.Default.Equals(SprayOpening, other.SprayOpening) && EqualityComparer<double>.Default.Equals(SteamPressureKpaAbsolute, other.SteamPressureKpaAbsolute) && EqualityComparer<FeedwaterSourceBoundary>.Default.Equals(Source, other.Source);
    /// <summary>
    /// Equals compares doubles through EqualityComparer, so NaN equals NaN here, which is not true
    /// for the double == operator.
    /// </summary>
    public void Deconstruct(out double StepSeconds, out bool PumpEnabled, out double FeedwaterOpening, out double DrumPressureKpaAbsolute, out bool SprayEnabled, out double SprayOpening, out double SteamPressureKpaAbsolute, out FeedwaterSourceBoundary Source)
        {
        StepSeconds = this.StepSeconds;
        PumpEnabled = this.PumpEnabled;
        FeedwaterOpening = this.FeedwaterOpening;
        DrumPressureKpaAbsolute = this.DrumPressureKpaAbsolute;
        SprayEnabled = this.SprayEnabled;
        SprayOpening = this.SprayOpening;
        SteamPressureKpaAbsolute = this.SteamPressureKpaAbsolute;
        Source = this.Source;
        }
    }
