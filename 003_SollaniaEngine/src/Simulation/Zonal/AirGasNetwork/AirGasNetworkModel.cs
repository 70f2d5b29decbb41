/*
 * Accelerates the coupled thermal fixed point of the air/gas network with a Newton-type scheme
 * over eleven unknowns: ten node temperatures in `Nodes` order, then the burned-gas constant. The
 * caller evaluates a residual for each vector this class hands out and passes the pair back to
 * `Next`. `Next` then either fills a finite-difference Jacobian column, rejects and halves the
 * previous trial, or solves for a new bounded step. `Read` packs a thermal boundary into that
 * vector, and `Boundary` expands one back. The records at the top hold resistance, fan-curve and
 * solver settings as plain data.
 */
namespace Sollania.Engine.Simulation.Zonal.AirGasNetwork;

internal sealed record AirGasResistance(
    double InletAreaSquareMetres,
    double OutletAreaSquareMetres,
    double LinearPaPerKgPerSecond,
    double LossCoefficient,
    bool InletIsReservoir = false);

internal sealed record AirGasFanCurve(
    double ShutoffTotalPressurePa,
    double QuadraticPaPerVolumeFlowSquared,
    double ReferenceDensityKgPerCubicMetre,
    double MinimumReferenceVolumeFlow,
    double MaximumReferenceVolumeFlow,
    double MinimumRunningSpeedRatio,
    double MaximumSpeedRatio,
    double StoppedLossCoefficient);

internal sealed record AirGasSolverOptions
{
    internal double PressureTolerancePa { get; init; } = 1e-8;
    internal double FlowToleranceKgPerSecond { get; init; } = 1e-9;
    internal int MaximumIterations { get; init; } = 40;
    internal double MaximumMach { get; init; } = 0.2;
    internal double MaximumPressureFraction { get; init; } = 0.05;
}

/// <summary>
/// Keeps state between calls, so one instance serves one iteration sequence. Each vector returned
/// by `Next`, `TryBacktrackInvalidTrial` or the restart must be evaluated, and its residual must be
/// the next input to `Next`.
/// </summary>
internal sealed class AirGasFixedPointAccelerator
{
    private const int Size = 11;
    // A trial that does not reduce the residual is halved up to this many
    // times. With a warm Jacobian, three successive halvings fall back to one
    // perturbation sweep for the current state.
    private const int MaximumBacktracks = 12;
    /// <summary>
    /// Order fixes the vector layout: entry c is the temperature of node Nodes[c], and entry 10 is
    /// the gas constant.
    /// </summary>
    internal static readonly int[] Nodes = [2, 4, 7, 8, 9, 10, 11, 12, 14, 16];
    /// <summary>
    /// Estimated derivative of the residual with respect to the eleven unknowns. With the cold -1
    /// diagonal, `Solve` returns step = f, so the first proposal is x + f, a plain fixed-point
    /// step.
    /// </summary>
    private double[,] _jacobian;
    /// <summary>
    /// Last accepted state and its residual; trials and perturbations are measured from these.
    /// </summary>
    private double[]? _baseX;
    private double[]? _baseF;
    /// <summary>
    /// Unscaled Newton direction; null while no trial is outstanding.
    /// </summary>
    private double[]? _step;
    private int _backtracks;
    private bool _usingWarmJacobian;
    /// <summary>
    /// Index of the Jacobian column being sampled, or -1 when not sampling.
    /// </summary>
    private int _column = -1;
    /// <summary>
    /// Fraction of `_step` used by the current trial, reduced by the bound limits and each halving.
    /// </summary>
    private double _scale = 1;

    // Warm Jacobians are scoped to one coupled operation. The -1 diagonal is
    // the cold contraction seed for every cold call.
    internal AirGasFixedPointAccelerator(double[,]? warmJacobian)
    {
        _usingWarmJacobian = warmJacobian is not null;
        _jacobian = warmJacobian is null ? new double[Size, Size] : (double[,])warmJacobian.Clone();
        if (warmJacobian is null)
            for (var b = 0; b < Size; b++) _jacobian[b, b] = -1;
    }

    internal bool IsSamplingJacobian => _column >= 0;
    internal bool IsBacktracking => _column < 0 && _backtracks > 0;
    /// <summary>
    /// A copy, so a caller can pass it as the warm Jacobian of a later operation without sharing
    /// this instance's matrix.
    /// </summary>
    internal double[,]? Jacobian => _jacobian is null ? null : (double[,])_jacobian.Clone();

    internal static double[] Read(AirGasThermalBoundary b)
    {
        // Index 10 takes the furnace gas constant, which `Boundary` later writes to nodes 7 to 16.
        var a = new double[Size];
        for (var c = 0; c < Nodes.Length; c++) a[c] = b.At((AirGasNode)Nodes[c]).TemperatureKelvin;
        a[10] = b.At(AirGasNode.Furnace).GasConstantJPerKgKelvin;
        return a;
    }

    // Expand the temperature/gas-constant unknown into the complete thermal
    // boundary. Nodes 3, 5, 6, 13 and 15 copy their neighbours, nodes 7 and
    // above take the burned-gas constant, and all other entries retain the
    // provider's state for this call.
    internal static AirGasThermalBoundary Boundary(double pressure, double[] x, AirGasThermalBoundary properties)
    {
        var states = Enumerable.Range(0, 17)
            .Select(i => properties.At((AirGasNode)i))
            .ToArray();
        for (var c = 0; c < Nodes.Length; c++)
        {
            var e = states[Nodes[c]];
            e = e with { TemperatureKelvin = x[c] };
            states[Nodes[c]] = e;
        }
        states[3] = states[2]; states[5] = states[6] = states[4]; states[13] = states[12]; states[15] = states[14];
        for (var g = 7; g < 17; g++)
        {
            var e = states[g];
            e = e with { GasConstantJPerKgKelvin = x[10] };
            states[g] = e;
        }
        return new AirGasThermalBoundary(pressure, states);
    }

    internal double StepScale => _scale;

    /// <summary>
    /// Used when a trial could not be evaluated at all. It is refused during sampling, before any
    /// step, or once all halvings are spent; a false result leaves recovery to the caller.
    /// </summary>
    internal bool TryBacktrackInvalidTrial(out double[] trial)
    {
        trial = [];
        if (_baseX is null || _step is null || _column >= 0 || _backtracks >= MaximumBacktracks)
            return false;
        if (_usingWarmJacobian && _backtracks >= 3)
        {
            _usingWarmJacobian = false;
            _step = null;
            _jacobian = new double[Size, Size];
            _column = 0;
            trial = Perturbed();
        }
        else
        {
            _scale *= 0.5;
            _backtracks++;
            trial = Trial();
        }
        return true;
    }

    /// <summary>
    /// The gas constant moves by 1e-6. Temperatures move by 1e-5, downward near the 2500 K ceiling
    /// so the perturbed state stays in range.
    /// </summary>
    private double Perturbation(int i) => i == 10 ? 1e-6 : _baseX![i] > 2500 - 1e-5 ? -1e-5 : 1e-5;

    internal double[] Next(double[] x, double[] f)
    {
        // During Jacobian sampling, each returned vector is the state to be
        // evaluated for column `_column`.
        if (_column >= 0)
        {
            // Forward difference for one column: (f - baseF) / h, where the perturbed state
            // differs from the base only in entry `_column`.
            for (var b = 0; b < Size; b++) _jacobian[b, _column] = (f[b] - _baseF![b]) / Perturbation(_column);
            if (++_column < Size)
                return Perturbed();
            _column = -1;
            return Propose();
        }

        if (_baseX is not null && _step is not null)
        {
            // The warm Jacobian has already needed three halvings and this trial still failed to
            // cut the residual tenfold, so it is discarded. The sweep restarts from the old base,
            // not from x.
            if (_usingWarmJacobian && _backtracks >= 3 && Norm(f) > Norm(_baseF!) * 0.1)
            {
                _usingWarmJacobian = false;
                _step = null;
                _jacobian = new double[Size, Size];
                _column = 0;
                return Perturbed();
            }
            // Sufficient-decrease test on the max-norm. At scale 1, the residual must drop below
            // 0.9999 of the base residual.
            if (Norm(f) > Norm(_baseF!) * (1 - 1e-4 * _scale))
            {
                if (_backtracks < MaximumBacktracks)
                {
                    _scale *= 0.5;
                    _backtracks++;
                    return Trial();
                }
                return RestartWithBoundedFixedPoint();
            }
            // The first acceptance invalidates the supplied warm operator.
            _usingWarmJacobian = false;
            // A gain smaller than tenfold is accepted, but x becomes the base and the Jacobian is
            // rebuilt by a full sweep instead of a secant update.
            if (Norm(f) > Norm(_baseF!) * .1)
            {
                _baseX = x;
                _baseF = f;
                _step = null;
                _jacobian = new double[Size, Size];
                _column = 0;
                return Perturbed();
            }

            // Modified secant update for the observed step.
            var s = new double[Size];
            var y = new double[Size];
            var sy = 0d;
            // Despite the names, `sy` is s·s, the squared step length.
            for (var i = 0; i < Size; i++)
            {
                s[i] = x[i] - _baseX[i];
                sy += s[i] * s[i];
            }
            if (sy > 1e-20)
            {
                for (var i = 0; i < Size; i++)
                {
                    y[i] = f[i] - _baseF[i];
                    for (var j = 0; j < Size; j++) y[i] -= _jacobian[i, j] * s[j];
                }
                // Rank-one correction so that J·s reproduces the observed residual change f −
                // baseF; other directions are unchanged.
                for (var i = 0; i < Size; i++)
                    for (var j = 0; j < Size; j++)
                        _jacobian[i, j] += (y[i] * s[j]) / sy;
            }
        }

        _baseX = x;
        _baseF = f;
        if (_jacobian is null)
        {
            _jacobian = new double[Size, Size];
            _column = 0;
            return Perturbed();
        }
        return Propose();
    }

    private double[] RestartWithBoundedFixedPoint()
    {
        // Once all capped halvings are spent, take one bounded fixed-point
        // step and return to the cold operator.
        var x = new double[Size];
        for (var i = 0; i < Size; ++i)
        {
            var cap = i == 10 ? 30d : 400d;
            var floor = i == 10 ? 1e-6 : 200d;
            var ceiling = i == 10 ? double.MaxValue : 2500d;
            // The residual itself is the step, clipped per entry and then to the bounds. Example:
            // base 300 K with residual 1000 gives 300 + 400 = 700 K.
            x[i] = Math.Clamp(_baseX![i] + Math.Clamp(_baseF![i], -cap, cap), floor, ceiling);
        }
        // Clearing the base makes the next `Next` call adopt the returned state without any
        // decrease test.
        _baseX = null; _baseF = null; _step = null;
        _jacobian = new double[Size, Size];
        for (var i = 0; i < Size; ++i) _jacobian[i, i] = -1;
        _usingWarmJacobian = false;
        _column = -1;
        _backtracks = 0;
        _scale = 1;
        return x;
    }

    private double[] Perturbed()
    {
        var x = (double[])_baseX!.Clone();
        x[_column] += Perturbation(_column);
        return x;
    }

    private double[] Propose()
    {
        // Solves J·step = −f.
        _step = Solve(_jacobian, _baseF!);
        _scale = 1;
        _backtracks = 0;
        for (var i = 0; i < Size; i++)
        {
            var cap = i == 10 ? 30.0 : 400.0;
            // Example: base 2400 K and step +500 K. The cap gives 400/500 = 0.8, while the ceiling
            // gives 0.99·100/500 = 0.198. The trial is then about 2499 K.
            if (Math.Abs(_step[i]) > cap) _scale = Math.Min(_scale, cap / Math.Abs(_step[i]));
            var floor = i == 10 ? 1e-6 : 200.0;
            var ceiling = i == 10 ? double.MaxValue : 2500.0;
            if (_step[i] > 0) _scale = Math.Min(_scale, .99 * (ceiling - _baseX![i]) / _step[i]);
            else if (_step[i] < 0) _scale = Math.Min(_scale, .99 * (floor - _baseX![i]) / _step[i]);
        }

        return Trial();
    }

    private double[] Trial()
    {
        var trial = new double[Size];
        for (var i = 0; i < Size; i++) trial[i] = _baseX![i] + _scale * _step![i];
        return trial;
    }

    /// <summary>
    /// Max-norm; every acceptance test compares residuals with it.
    /// </summary>
    private static double Norm(double[] f) => f.Max(Math.Abs);

    private static double[] Solve(double[,] jac, double[] f)
    {
        var a = (double[,])jac.Clone();
        var b = f.Select(v => -v).ToArray();
        for (var i = 0; i < Size; i++)
        {
            double rowSum = 0;
            for (var j = 0; j < Size; j++) rowSum += Math.Abs(a[i, j]);
            // A row that is nearly all zero gets a −1 diagonal, so its unknown takes a fixed-point
            // step instead of making the matrix singular.
            if (rowSum < 1e-8) a[i, i] = -1;
        }

        for (var p = 0; p < Size; p++)
        {
            var pivot = p;
            for (var r = p + 1; r < Size; r++) if (Math.Abs(a[r, p]) > Math.Abs(a[pivot, p])) pivot = r;
            // When no usable pivot remains, the residual is returned as the step, which is the
            // same direction the cold −1 diagonal gives.
            if (Math.Abs(a[pivot, p]) < 1e-12) return (double[])f.Clone();
            if (pivot != p)
            {
                for (var c = p; c < Size; c++) (a[p, c], a[pivot, c]) = (a[pivot, c], a[p, c]);
                (b[p], b[pivot]) = (b[pivot], b[p]);
            }

            for (var r = p + 1; r < Size; r++)
            {
                var m = a[r, p] / a[p, p];
                // Entries below the pivot are not cleared, since back substitution only reads the
                // upper triangle.
                for (var c = p + 1; c < Size; c++) a[r, c] -= m * a[p, c];
                b[r] -= m * b[p];
            }
        }

        var x = new double[Size];
        for (var i = Size - 1; i >= 0; i--)
        {
            var v = b[i];
            for (var j = i + 1; j < Size; j++) v -= a[i, j] * x[j];
            x[i] = v / a[i, i];
        }

        return x;
    }

}
