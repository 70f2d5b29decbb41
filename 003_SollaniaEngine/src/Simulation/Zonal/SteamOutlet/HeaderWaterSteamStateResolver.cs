/*
 * Turns a header's stored mass and internal energy into a full water-steam state on the saturated
 * or superheated vapor branch, and can also build a state from a given pressure and mass. Resolve
 * derives specific volume and specific energy, then uses log-pressure bisection to find the
 * pressure at which saturated vapor has that specific volume. It compares the target energy with
 * the vapor energy at that boundary pressure to choose between a mixture search and a superheated
 * search. Both searches narrow a pressure bracket with InterpolatePressure, for at most
 * ThermodynamicSolveIterations steps. Every rejection or failure is raised as
 * HeaderWaterSteamStateResolutionException.
 */
using Sollania.Engine.Simulation.Zonal.Coupling;
using Sollania.Engine.Simulation.Zonal.Thermodynamics;

namespace Sollania.Engine.Simulation.Zonal.SteamOutlet;

/// <summary>
/// Resolves exact v-u states on the configured saturated-vapor and superheated IF97 branches.
/// </summary>
internal static class HeaderWaterSteamStateResolver
{
    /// <summary>
    /// Shared step cap for the vapor-boundary, mixture and superheated searches. When a loop runs
    /// out, the boundary search returns its last midpoint. The mixture search throws. The
    /// superheated search accepts its best point only within propertyResolutionTolerance.
    /// </summary>
    private const int ThermodynamicSolveIterations = 96;
    /// <summary>
    /// Relative looseness used when a superheated point cannot be brought within energyTolerance.
    /// For a target of 2600 kJ/kg it accepts a residual up to 2.6e-4 kJ/kg.
    /// </summary>
    private const double SuperheatedPropertyResolutionRelativeTolerance = 1e-7;

    /// <summary>
    /// Fills the header entirely with saturated vapor at the initial pressure. Mass is volume over
    /// vapor specific volume, stored energy is that mass times the vapor specific internal energy,
    /// and quality is 1.
    /// </summary>
    public static HeaderThermodynamicState CreateSaturatedVaporInitial(SteamOutletParameters parameters)
    {
        var saturation = SaturatedWaterProperties.AtPressure(
            parameters.InitialHeaderPressureKpaAbsolute);

        // With no liquid present, a 2 m3 header and a vapor specific volume of 0.5 m3/kg give 4
        // kg.
        var zeroWaterMass = parameters.HeaderVolumeCubicMetres /
                            saturation.VaporSpecificVolumeCubicMetresPerKg;

        return new HeaderThermodynamicState(
            zeroWaterMass,
            zeroWaterMass * saturation.VaporSpecificInternalEnergyKjPerKg,
            saturation.PressureKpaAbsolute,
            saturation.TemperatureKelvin,
            saturation.VaporSpecificInternalEnergyKjPerKg,
            saturation.VaporSpecificEnthalpyKjPerKg,
            saturation.VaporSpecificVolumeCubicMetresPerKg,
            1.0,
            HeaderWaterSteamPhase.SaturatedVapor);
    }

    public static HeaderThermodynamicState Resolve(
        double massKg,
        double storedInternalEnergyKj,
        SteamOutletParameters parameters)
    {
        // Both checks come before the divisions below, so specific volume and specific energy are
        // always finite and positive.
        if (!double.IsFinite(massKg) || massKg <= 0d)
            throw new HeaderWaterSteamStateResolutionException("Header mass must remain finite and positive.");

        if (!double.IsFinite(storedInternalEnergyKj) || storedInternalEnergyKj <= 0d)
            throw new HeaderWaterSteamStateResolutionException(
                "Header stored internal energy must remain finite and positive.");

        var specificVolume = parameters.HeaderVolumeCubicMetres / massKg;
        var targetSpecificInternalEnergy = storedInternalEnergyKj / massKg;

        // The whole search domain is bounded by these two configured pressures, and every bracket
        // below stays inside them.
        var lowerPressure = parameters.MinimumWaterPartialPressureKpaAbsolute;
        var upperPressure = parameters.MaximumHeaderPressureKpaAbsolute;

        var lowerSaturation = SaturatedWaterProperties.AtPressure(lowerPressure);
        var upperSaturation = SaturatedWaterProperties.AtPressure(upperPressure);

        // Resolve continues only when the lower residual is non-negative and the upper residual is
        // non-positive. This means the header's specific volume lies between the saturated vapor
        // volumes at the two bounds, so a boundary pressure exists inside the domain.
        var lowerVaporResidual =
            lowerSaturation.VaporSpecificVolumeCubicMetresPerKg - specificVolume;

        var upperVaporResidual =
            upperSaturation.VaporSpecificVolumeCubicMetresPerKg - specificVolume;

        if (lowerVaporResidual < 0d || upperVaporResidual > 0d)
        {
            throw new HeaderWaterSteamStateResolutionException(
                $"Header specific volume {specificVolume:R} m3/kg does not intersect the " +
                "configured saturated-vapor pressure domain.");
        }

        // This pressure puts the header's specific volume exactly on the saturated vapor line. It
        // is the top of any mixture bracket and the bottom of the superheated search.
        var vaporBoundaryPressure = FindVaporBoundaryPressure(specificVolume, parameters);

        var vaporBoundary = SaturatedWaterProperties.AtPressure(
            vaporBoundaryPressure);

        // Lever-rule mixture energy at the lowest allowed pressure for this specific volume. It is
        // the low end of the mixture bracket.
        var lowerVaporEnergyResidual =
            CalculateSaturatedInternalEnergy(lowerSaturation, specificVolume)
                .InternalEnergyKjPerKg -
            targetSpecificInternalEnergy;

        var vaporBoundaryEnergyResidual =
            vaporBoundary.VaporSpecificInternalEnergyKjPerKg -
            targetSpecificInternalEnergy;

        // Takes the larger of a tiny round-off floor and 1e-4 times the coupling tolerance. For a
        // target of 2500 kJ/kg and a CouplingRelativeTolerance of 1e-6, the second term is 2.5e-7
        // kJ/kg, which exceeds the floor of about 1.8e-11.
        var energyTolerance = Math.Max(
            7.105427357601002E-15 * Math.Max(1d, Math.Abs(targetSpecificInternalEnergy)),
            1e-4 *
            parameters.CouplingRelativeTolerance *
            Math.Abs(targetSpecificInternalEnergy));

        // A target equal to the boundary vapor energy within tolerance is returned directly as
        // saturated vapor with quality 1, with no search.
        if (Math.Abs(vaporBoundaryEnergyResidual) <= energyTolerance)
        {
            return CreateSaturatedState(
                massKg,
                storedInternalEnergyKj,
                specificVolume,
                vaporBoundary,
                quality: 1d);
        }

        // The residual is non-positive at the lowest pressure and non-negative at the boundary, so
        // the mixture search starts from a sign-changing bracket.
        if (lowerVaporEnergyResidual <= 0d && vaporBoundaryEnergyResidual >= 0d)
        {
            return ResolveSaturatedMixture(
                massKg,
                storedInternalEnergyKj,
                specificVolume,
                targetSpecificInternalEnergy,
                lowerPressure,
                vaporBoundaryPressure,
                parameters,
                energyTolerance);
        }

        // Reaching here with a target below the boundary energy means it is also below the
        // lowest-pressure mixture energy, so no supported state matches it.
        if (targetSpecificInternalEnergy <
            vaporBoundary.VaporSpecificInternalEnergyKjPerKg - energyTolerance)
        {
            throw new HeaderWaterSteamStateResolutionException(
                "Header mass and energy do not define a supported saturated-vapor " +
                "or superheated-vapor state in the configured domain.");
        }

        // Fallback acceptance tolerance, used only when the superheated search ends without
        // meeting energyTolerance. It is never tighter than energyTolerance.
        var propertyResolutionTolerance = Math.Max(
            energyTolerance,
            SuperheatedPropertyResolutionRelativeTolerance *
            Math.Abs(targetSpecificInternalEnergy));

        return ResolveSuperheated(
            massKg,
            storedInternalEnergyKj,
            specificVolume,
            targetSpecificInternalEnergy,
            vaporBoundaryPressure,
            vaporBoundary,
            parameters,
            energyTolerance,
            propertyResolutionTolerance);
    }

    /// <summary>
    /// Solves the forward problem: pressure and mass are given, and stored energy is computed from
    /// the resulting state rather than supplied.
    /// </summary>
    public static HeaderThermodynamicState ResolveAtPressureAndMass(
        double pressureKpaAbsolute,
        double massKg,
        SteamOutletParameters parameters)
    {
        if (!double.IsFinite(pressureKpaAbsolute) ||
            pressureKpaAbsolute < parameters.MinimumWaterPartialPressureKpaAbsolute ||
            pressureKpaAbsolute > parameters.MaximumHeaderPressureKpaAbsolute)
        {
            throw new HeaderWaterSteamStateResolutionException(
                "Header pressure is outside the configured IF97 domain.");
        }

        if (!double.IsFinite(massKg) || massKg <= 0d)
            throw new HeaderWaterSteamStateResolutionException("Header mass must remain finite and positive.");

        var specificVolume = parameters.HeaderVolumeCubicMetres / massKg;
        var saturation = SaturatedWaterProperties.AtPressure(pressureKpaAbsolute);

        // A small relative allowance so that a specific volume just above the vapor volume through
        // rounding is still treated as saturated.
        var saturationTolerance =
            7.105427357601002E-15 *
            Math.Max(Math.Abs(specificVolume), saturation.VaporSpecificVolumeCubicMetresPerKg);

        // A specific volume between the liquid and vapor volumes at this pressure is a mixture.
        // Quality and energy then come from the lever rule.
        if (specificVolume >= saturation.LiquidSpecificVolumeCubicMetresPerKg &&
            specificVolume <= saturation.VaporSpecificVolumeCubicMetresPerKg + saturationTolerance)
        {
            var (internalEnergy, quality) = CalculateSaturatedInternalEnergy(saturation, specificVolume);
            var internalEnergyKj = massKg * internalEnergy;

            return CreateSaturatedState(
                massKg,
                internalEnergyKj,
                specificVolume,
                saturation,
                quality);
        }

        // A specific volume denser than saturated liquid at this pressure is a compressed-liquid
        // state, which is rejected.
        if (specificVolume < saturation.LiquidSpecificVolumeCubicMetresPerKg)
        {
            throw new HeaderWaterSteamStateResolutionException(
                "Compressed-liquid header states are outside the supported process-header domain.");
        }

        // What remains is lighter than saturated vapor, so the temperature at this pressure and
        // volume is looked up on the superheated branch.
        var point = ResolveSuperheatedAtPressure(
            pressureKpaAbsolute,
            specificVolume,
            parameters.MaximumHeaderTemperatureKelvin);

        if (point is not { } resolvedPoint)
        {
            throw new HeaderWaterSteamStateResolutionException(
                "The pressure/mass header state is outside the superheated IF97 domain.");
        }

        var specificInternalEnergyKjPerKg = resolvedPoint.SpecificInternalEnergyKjPerKg;
        var storedInternalEnergyKj = massKg * specificInternalEnergyKjPerKg;

        // Enthalpy is u + p v. With pressure in kPa and volume in m3/kg, p v is already in kJ/kg.
        return new HeaderThermodynamicState(
            massKg,
            storedInternalEnergyKj,
            pressureKpaAbsolute,
            resolvedPoint.TemperatureKelvin,
            specificInternalEnergyKjPerKg,
            specificInternalEnergyKjPerKg + pressureKpaAbsolute * specificVolume,
            specificVolume,
            vaporQualityFraction: null,
            HeaderWaterSteamPhase.SuperheatedVapor);
    }

    /// <summary>
    /// Regula-falsi search along the saturation curve. At each candidate pressure, quality is
    /// recomputed from the fixed specific volume and the mixture energy is compared with the
    /// target. The sign of the residual decides which bracket end moves.
    /// </summary>
    private static HeaderThermodynamicState ResolveSaturatedMixture(
        double massKg,
        double storedInternalEnergyKj,
        double specificVolume,
        double targetSpecificInternalEnergy,
        double lowerPressure,
        double upperPressure,
        SteamOutletParameters parameters,
        double energyTolerance)
    {
        // The end energies seed the first secant estimate. They are then replaced by each accepted
        // candidate's energy.
        var lowerEnergy =
            CalculateSaturatedInternalEnergy(
                    SaturatedWaterProperties.AtPressure(lowerPressure),
                    specificVolume)
                .InternalEnergyKjPerKg;

        var upperEnergy =
            CalculateSaturatedInternalEnergy(
                    SaturatedWaterProperties.AtPressure(upperPressure),
                    specificVolume)
                .InternalEnergyKjPerKg;

        var quality = 0d;

        for (var iteration = 0; iteration < ThermodynamicSolveIterations; iteration++)
        {
            var candidatePressure = InterpolatePressure(
                lowerPressure,
                upperPressure,
                lowerEnergy - targetSpecificInternalEnergy,
                upperEnergy - targetSpecificInternalEnergy,
                iteration);

            var saturation = SaturatedWaterProperties.AtPressure(candidatePressure);

            var (mixtureInternalEnergy, candidateQuality) =
                CalculateSaturatedInternalEnergy(saturation, specificVolume);

            quality = candidateQuality;

            var residual = mixtureInternalEnergy - targetSpecificInternalEnergy;

            if (Math.Abs(residual) <= energyTolerance)
            {
                return CreateSaturatedState(
                    massKg,
                    storedInternalEnergyKj,
                    specificVolume,
                    saturation,
                    quality);
            }

            // Following the entry bracket's orientation, too little energy moves the lower
            // pressure up, and too much moves the upper pressure down.
            if (residual < 0d)
            {
                lowerPressure = candidatePressure;
                lowerEnergy = mixtureInternalEnergy;
            }
            else
            {
                upperPressure = candidatePressure;
                upperEnergy = mixtureInternalEnergy;
            }
        }

        // Running out of steps is a hard failure here. This search keeps no best-point fallback.
        throw new HeaderWaterSteamStateResolutionException(
            "Saturated header inversion exceeded its iteration limit.");
    }

    /// <summary>
    /// Searches superheated states along the header's fixed specific volume. It starts at the
    /// saturated vapor boundary and raises pressure until the energy reaches the target or the
    /// property evaluation stops giving valid points. It then trims the bracket to valid pressures
    /// and narrows it by secant and bisection steps, accepting a near miss within
    /// propertyResolutionTolerance.
    /// </summary>
    private static HeaderThermodynamicState ResolveSuperheated(
        double massKg,
        double storedInternalEnergyKj,
        double specificVolume,
        double targetSpecificInternalEnergy,
        double vaporBoundaryPressure,
        SaturatedWaterProperties vaporBoundary,
        SteamOutletParameters parameters,
        double energyTolerance,
        double propertyResolutionTolerance)
    {
        // The lower end starts on the saturated vapor line, using the saturation temperature and
        // the vapor internal energy at the boundary pressure.
        var lowerPressure = vaporBoundaryPressure;
        var lowerEnergy = vaporBoundary.VaporSpecificInternalEnergyKjPerKg;
        var lowerPoint = new SuperheatedPoint(
            vaporBoundary.TemperatureKelvin,
            vaporBoundary.VaporSpecificInternalEnergyKjPerKg);

        // The first upper trial is 20 percent or 0.01 kPa above the boundary, whichever is larger,
        // capped at the maximum. A boundary of 100 kPa gives 120 kPa, and a boundary of 0.02 kPa
        // gives 0.03 kPa.
        var upperPressure = Math.Min(
            parameters.MaximumHeaderPressureKpaAbsolute,
            Math.Max(vaporBoundaryPressure * 1.2d, vaporBoundaryPressure + 0.01d));

        SuperheatedPoint? upperPoint = null;

        while (upperPressure <= parameters.MaximumHeaderPressureKpaAbsolute)
        {
            upperPoint = ResolveSuperheatedAtPressure(
                upperPressure,
                specificVolume,
                parameters.MaximumHeaderTemperatureKelvin);

            // A null point means this pressure has no valid superheated state for the volume, so
            // expansion stops with upperPoint left null.
            if (upperPoint is null)
                break;

            if (upperPoint.Value.SpecificInternalEnergyKjPerKg >= targetSpecificInternalEnergy)
                break;

            // The energy is still below the target, so this valid point becomes the new lower end
            // of the bracket.
            lowerPressure = upperPressure;
            lowerEnergy = upperPoint.Value.SpecificInternalEnergyKjPerKg;
            lowerPoint = upperPoint.Value;

            // Once the upper trial equals the cap, the Min below would keep producing the same
            // pressure, so this break ends the loop.
            if (upperPressure >= parameters.MaximumHeaderPressureKpaAbsolute)
                break;

            // Each step grows the trial pressure by a factor of 1.5 until the cap: 120, 180, 270
            // kPa and so on.
            upperPressure = Math.Min(
                parameters.MaximumHeaderPressureKpaAbsolute,
                upperPressure * 1.5d);
        }

        // Expansion hit an invalid pressure. Bisecting in log pressure between the last valid
        // point and that pressure finds the highest pressure that still resolves.
        if (upperPoint is null && upperPressure > lowerPressure)
        {
            var bisectionLowerPressure = lowerPressure;
            var bisectionLowerPoint = lowerPoint;
            var bisectionUpperPressure = upperPressure;

            for (var iteration = 0; iteration < ThermodynamicSolveIterations; iteration++)
            {
                var proposedPressure = Math.Sqrt(
                    bisectionLowerPressure * bisectionUpperPressure);

                // This mathematically closed bracket is reached when adjacent double pressures
                // separate the property-resolvable branch from its invalid side.
                if (proposedPressure <= bisectionLowerPressure ||
                    proposedPressure >= bisectionUpperPressure)
                {
                    break;
                }

                var proposedPoint = ResolveSuperheatedAtPressure(
                    proposedPressure,
                    specificVolume,
                    parameters.MaximumHeaderTemperatureKelvin);

                if (proposedPoint is null)
                {
                    bisectionUpperPressure = proposedPressure;
                    continue;
                }

                bisectionLowerPressure = proposedPressure;
                bisectionLowerPoint = proposedPoint.Value;
            }

            // If no valid midpoint was found, the upper end collapses onto the lower point. The
            // check below then treats the target as unbracketed.
            upperPressure = bisectionLowerPressure;
            upperPoint = bisectionLowerPoint;
        }

        // When the target is still above the upper end's energy, no crossing exists. The nearer
        // end is accepted within propertyResolutionTolerance; otherwise the search fails with
        // diagnostic values.
        if (upperPoint is null ||
            upperPoint.Value.SpecificInternalEnergyKjPerKg < targetSpecificInternalEnergy)
        {
            var closestPressure = lowerPressure;
            var closestPoint = lowerPoint;

            var smallestResidual = Math.Abs(
                lowerPoint.SpecificInternalEnergyKjPerKg -
                targetSpecificInternalEnergy);

            if (upperPoint is not null)
            {
                var upperResidual = Math.Abs(
                    upperPoint.Value.SpecificInternalEnergyKjPerKg -
                    targetSpecificInternalEnergy);

                if (upperResidual < smallestResidual)
                {
                    closestPressure = upperPressure;
                    closestPoint = upperPoint.Value;
                    smallestResidual = upperResidual;
                }
            }

            if (smallestResidual <= propertyResolutionTolerance)
            {
                return CreateSuperheatedState(
                    massKg,
                    storedInternalEnergyKj,
                    specificVolume,
                    targetSpecificInternalEnergy,
                    closestPressure,
                    closestPoint);
            }

            throw new HeaderWaterSteamStateResolutionException(
                "Superheated header inversion could not bracket the requested internal energy; " +
                $"v={specificVolume:R} m3/kg, targetU={targetSpecificInternalEnergy:R} kJ/kg, " +
                $"boundaryP={vaporBoundaryPressure:R} kPa, " +
                $"lowerU={lowerEnergy:R} kJ/kg, " +
                $"upperP={upperPressure:R} kPa, " +
                $"upperU={upperPoint?.SpecificInternalEnergyKjPerKg.ToString("R") ?? "unavailable"} kJ/kg.");
        }

        // From here the target lies between lowerEnergy and upperEnergy, and both ends are valid
        // superheated points.
        var upperEnergy = upperPoint.Value.SpecificInternalEnergyKjPerKg;

        // Best-point tracking starts from both bracket ends, so the fallback after the loop always
        // has a valid candidate.
        var bestPressure = lowerPressure;
        var bestPoint = lowerPoint;
        var bestResidual = Math.Abs(
            lowerPoint.SpecificInternalEnergyKjPerKg - targetSpecificInternalEnergy);

        var upperBestResidual = Math.Abs(
            upperPoint.Value.SpecificInternalEnergyKjPerKg - targetSpecificInternalEnergy);

        if (upperBestResidual < bestResidual)
        {
            bestPressure = upperPressure;
            bestPoint = upperPoint.Value;
            bestResidual = upperBestResidual;
        }

        for (var iteration = 0; iteration < ThermodynamicSolveIterations; iteration++)
        {
            var candidatePressure = InterpolatePressure(
                lowerPressure,
                upperPressure,
                lowerEnergy - targetSpecificInternalEnergy,
                upperEnergy - targetSpecificInternalEnergy,
                iteration);

            // An exact finite-double midpoint cannot tighten this interval further.
            if (candidatePressure <= lowerPressure || candidatePressure >= upperPressure)
                break;

            var candidate = ResolveSuperheatedAtPressure(
                candidatePressure,
                specificVolume,
                parameters.MaximumHeaderTemperatureKelvin);

            // An invalid candidate becomes the new upper end. A NaN upper energy makes the next
            // secant estimate non-finite, which forces geometric-mean bisection until a valid
            // upper point is found.
            if (candidate is not { } resolvedCandidate)
            {
                upperPressure = candidatePressure;
                upperEnergy = double.NaN;
                continue;
            }

            var residual = resolvedCandidate.SpecificInternalEnergyKjPerKg -
                           targetSpecificInternalEnergy;

            var absoluteResidual = Math.Abs(residual);

            // The closest point seen so far is kept for the fallback after the loop.
            if (absoluteResidual < bestResidual)
            {
                bestPoint = resolvedCandidate;
                bestPressure = candidatePressure;
                bestResidual = absoluteResidual;
            }

            if (absoluteResidual <= energyTolerance)
            {
                return CreateSuperheatedState(
                    massKg,
                    storedInternalEnergyKj,
                    specificVolume,
                    targetSpecificInternalEnergy,
                    candidatePressure,
                    resolvedCandidate);
            }

            // Energy below the target raises the lower pressure, and energy above it lowers the
            // upper pressure, which keeps the target bracketed.
            if (resolvedCandidate.SpecificInternalEnergyKjPerKg < targetSpecificInternalEnergy)
            {
                lowerPressure = candidatePressure;
                lowerEnergy = resolvedCandidate.SpecificInternalEnergyKjPerKg;
            }
            else
            {
                upperPressure = candidatePressure;
                upperEnergy = resolvedCandidate.SpecificInternalEnergyKjPerKg;
            }
        }

        // After the cap or a collapsed interval, the best point seen is accepted if it is within
        // the looser tolerance.
        if (bestResidual <= propertyResolutionTolerance)
        {
            return CreateSuperheatedState(
                massKg,
                storedInternalEnergyKj,
                specificVolume,
                targetSpecificInternalEnergy,
                bestPressure,
                bestPoint);
        }

        throw new HeaderWaterSteamStateResolutionException(
            "Superheated header inversion exceeded its iteration limit; " +
            $"lower u={lowerEnergy:R} kJ/kg, target u={targetSpecificInternalEnergy:R} kJ/kg, " +
            $"best residual={bestResidual:R} kJ/kg.");
    }

    private static double InterpolatePressure(
        double lower,
        double upper,
        double lowerResidual,
        double upperResidual,
        int iteration)
    {
        // False position: where the line through the two residuals crosses zero. Lower 100, upper
        // 200 with residuals -10 and 30 gives 100 + 10 * 100 / 40 = 125, while a bisection step
        // gives sqrt(20000), about 141.4.
        var linear = lower - lowerResidual * (upper - lower) / (upperResidual - lowerResidual);

        // Every fourth iteration falls back to log-pressure bisection so that a poorly
        // extrapolating residual still narrows the bracket.
        return (iteration % 4 == 3 || !double.IsFinite(linear) || linear <= lower || linear >= upper)
            ? Math.Sqrt(lower * upper)
            : linear;
    }

    /// <summary>
    /// Records the target energy rather than the point's own energy, so the specific energy matches
    /// stored energy over mass. Temperature comes from the resolved point.
    /// </summary>
    private static HeaderThermodynamicState CreateSuperheatedState(
        double massKg,
        double storedInternalEnergyKj,
        double specificVolume,
        double targetSpecificInternalEnergy,
        double pressureKpaAbsolute,
        SuperheatedPoint point)
        => new(
            massKg,
            storedInternalEnergyKj,
            pressureKpaAbsolute,
            point.TemperatureKelvin,
            targetSpecificInternalEnergy,
            targetSpecificInternalEnergy + pressureKpaAbsolute * specificVolume,
            specificVolume,
            vaporQualityFraction: null,
            HeaderWaterSteamPhase.SuperheatedVapor);

    /// <summary>
    /// Evaluates the state at one pressure and volume through SeuIf97PrimitiveAdapter. It returns
    /// null if saturation temperature already reaches the maximum, if the adapter throws
    /// ArgumentException or InvalidOperationException, if a result is not finite, or if temperature
    /// lies outside saturation to maximum, widened by a small tolerance.
    /// </summary>
    private static SuperheatedPoint? ResolveSuperheatedAtPressure(
        double pressureKpaAbsolute,
        double targetSpecificVolume,
        double maximumTemperatureKelvin)
    {
        var saturation = SaturatedWaterProperties.AtPressure(pressureKpaAbsolute);
        var temperatureLowerBound = saturation.TemperatureKelvin;

        if (temperatureLowerBound >= maximumTemperatureKelvin)
            return null;

        PressureVolumePrimitiveProperties properties;

        try
        {
            properties = SeuIf97PrimitiveAdapter.EvaluatePressureVolume(
                pressureKpaAbsolute,
                targetSpecificVolume);
        }
        catch (Exception exception)
            when (exception is ArgumentException or InvalidOperationException)
        {
            return null;
        }

        var temperatureKelvin = properties.TemperatureKelvin;
        var specificInternalEnergyKjPerKg = properties.SpecificInternalEnergyKjPerKg;

        // For a maximum of 1073.15 K the relative term is about 1.07e-7 K, which beats the 1e-8 K
        // floor.
        var temperatureResolutionTolerance = Math.Max(
            1e-8,
            1e-10 * maximumTemperatureKelvin);
        if (!double.IsFinite(temperatureKelvin) ||
            !double.IsFinite(specificInternalEnergyKjPerKg) ||
            temperatureKelvin < temperatureLowerBound - temperatureResolutionTolerance ||
            temperatureKelvin > maximumTemperatureKelvin + temperatureResolutionTolerance)
        {
            return null;
        }

        return new SuperheatedPoint(
            temperatureKelvin,
            specificInternalEnergyKjPerKg);
    }

    /// <summary>
    /// Log-pressure bisection for the saturated vapor line. A positive residual means the vapor is
    /// still less dense than the header at that pressure, so the lower bound moves up.
    /// </summary>
    private static double FindVaporBoundaryPressure(
        double specificVolume,
        SteamOutletParameters parameters)
    {
        var lower = parameters.MinimumWaterPartialPressureKpaAbsolute;
        var upper = parameters.MaximumHeaderPressureKpaAbsolute;

        for (var iteration = 0; iteration < ThermodynamicSolveIterations; iteration++)
        {
            var pressure = Math.Sqrt(lower * upper);

            var saturation = SaturatedWaterProperties.AtPressure(pressure);

            var residual = saturation.VaporSpecificVolumeCubicMetresPerKg - specificVolume;

            // Relative match of 1e-13 on specific volume, with an absolute floor of 1e-14 m3/kg.
            if (Math.Abs(residual) <= Math.Max(1e-14, 1e-13 * specificVolume))
                return pressure;

            if (residual > 0d)
                lower = pressure;
            else
                upper = pressure;
        }

        // After the cap the last midpoint is returned without raising an error.
        return Math.Sqrt(lower * upper);
    }

    /// <summary>
    /// Lever rule: x = (v - vf) / (vg - vf), and u = uf + x (ug - uf). With vf 0.001, vg 1.0 and v
    /// 0.5, x is about 0.4995. Clamping gives pure-vapor energy when v exceeds vg.
    /// </summary>
    private static (double InternalEnergyKjPerKg, double Quality)
        CalculateSaturatedInternalEnergy(
            SaturatedWaterProperties saturation,
            double specificVolume)
    {
        var quality = Math.Clamp(
            (specificVolume - saturation.LiquidSpecificVolumeCubicMetresPerKg) /
            (saturation.VaporSpecificVolumeCubicMetresPerKg -
             saturation.LiquidSpecificVolumeCubicMetresPerKg),
            0d,
            1d);

        var internalEnergy =
            saturation.LiquidSpecificInternalEnergyKjPerKg +
            quality * (
                saturation.VaporSpecificInternalEnergyKjPerKg -
                saturation.LiquidSpecificInternalEnergyKjPerKg);

        return (internalEnergy, quality);
    }

    /// <summary>
    /// Specific energy is taken from stored energy over mass, not from the saturation table, so the
    /// state stays consistent with the conserved quantities.
    /// </summary>
    private static HeaderThermodynamicState CreateSaturatedState(
        double massKg,
        double storedInternalEnergyKj,
        double specificVolume,
        SaturatedWaterProperties saturation,
        double quality)
    {
        var specificInternalEnergyKjPerKg = storedInternalEnergyKj / massKg;
        var specificEnthalpyKjPerKg =
            specificInternalEnergyKjPerKg + saturation.PressureKpaAbsolute * specificVolume;

        // Quality at or above 0.999999999 is labeled saturated vapor, so rounding just below 1
        // does not report a mixture.
        var phase = quality >= 0.999999999
            ? HeaderWaterSteamPhase.SaturatedVapor
            : HeaderWaterSteamPhase.SaturatedMixture;

        return new HeaderThermodynamicState(
            massKg,
            storedInternalEnergyKj,
            saturation.PressureKpaAbsolute,
            saturation.TemperatureKelvin,
            specificInternalEnergyKjPerKg,
            specificEnthalpyKjPerKg,
            specificVolume,
            Math.Clamp(quality, 0d, 1d),
            phase);
    }

    /// <summary>
    /// Temperature and internal energy from one superheated evaluation at a trial pressure.
    /// </summary>
    private readonly record struct SuperheatedPoint(
        double TemperatureKelvin,
        double SpecificInternalEnergyKjPerKg);
}

/// <summary>
/// Because it derives from InvalidOperationException, catch blocks for that base type also match
/// it, including the filter in ResolveSuperheatedAtPressure.
/// </summary>
public sealed class HeaderWaterSteamStateResolutionException : InvalidOperationException
{
    public HeaderWaterSteamStateResolutionException(string message) : base(message)
    {
    }
}
