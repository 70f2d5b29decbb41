/*
 * Models a boiler dome's water level in two parts: a geometric "true" level from the liquid
 * inventory, and a transient "false" level. The false level swells when falling pressure makes
 * liquid flash and shrinks when feed below saturation enters. Step runs once per time step and
 * pulls saturation properties from one shared Water object, which SatAtP, CpLiquidAtTsat and
 * DTsat_dP each re-update before reading. Filter and previous-value fields carry memory between
 * steps, so the first Step after construction or ResetDynamicState yields no pressure or feed
 * derivative. CaptureStepState and RestoreStepState save only the two levels and the calibration
 * offset, not the filters.
 */
using Rca.Physical;
using Rca.Physical.If97;
using System;

namespace Sollania;

public class DomeClass
{
    private const double EPS = 1e-9, MIN = 1e-6, VOL = 1e-9;

    private double _trueLevelCalibrationOffset;
    public double LevelTrue { get; private set; }
    public double LevelDeltaFalse { get; private set; }
    /// <summary>
    /// The indicator shows true plus false level, clamped to 0..Hmax; e.g. LevelTrue 0.95 m with
    /// false +0.10 m and Hmax 1.0 m reads 1.0 m.
    /// </summary>
    public double LevelForIndicator => Math.Clamp(LevelTrue + LevelDeltaFalse, 0.0, Hmax);

    public double Volume { get; set; } = 0.2;
    public double Area { get; set; } = 0.2;     // m²
    public double InventoryFrac { get; set; } = 1.0;
    public double FlashImpactFrac { get; set; } = 1.0;
    public double FeedImpactFrac { get; set; } = 1.0;
    public double FalseMax { get; set; } = 0.15;     // m — hard cap on false level
    public double TauFalse { get; set; } = 2.5;     // s — return time-constant of false level
    public double ZetaFlash { get; set; } = 0.4;     // dimensionless scale for flash-swell “bubble wake”
    public double ZetaFeed { get; set; } = 0.1;     // dimensionless scale for feed shrink

    public double DTrefFeed { get; set; } = 40.0;    // °C: saturation–feed ΔT that yields “full shrink”
    bool GateByQuality { get; set; } = true;   // off-boil disables both ΔP and C_f gating

    bool ShrinkOnDynamicsOnly { get; set; } = false; // use rate-based shrink factors
    double TauDeriv { get; set; } = 0.5;   // s: filter for dampening feed derivatives (raise if noisy)

    bool SmoothPressure { get; set; } = true;
    double TauPressure { get; set; } = 0.35; // s

    readonly Water water = new Water();

    double _prevP_bar = double.NaN;
    double _pFilt_bar = double.NaN;
    double _prevFeed = double.NaN, _prevTfeed = double.NaN;
    double _mFeedFilt = 0.0, _TfeedFilt = 0.0;
    double _TsatC_last = 100.0;

    internal StepState CaptureStepState() => new()
    {
        LevelTrue = LevelTrue,
        LevelDeltaFalse = LevelDeltaFalse,
        _trueLevelCalibrationOffset = _trueLevelCalibrationOffset
    };

    internal void RestoreStepState(StepState state)
    {
        LevelTrue = state.LevelTrue;
        LevelDeltaFalse = state.LevelDeltaFalse;
        _trueLevelCalibrationOffset = state._trueLevelCalibrationOffset;
    }

    /// <summary>
    /// Moves the persistent calibration offset by the gap between the clamped target and the
    /// current true level, so later Step calls keep that shift on top of the geometric level; e.g.
    /// LevelTrue 0.3, target 0.5 adds +0.2 to the offset.
    /// </summary>
    public void SetProjectedTrueLevel(double targetLevelMetres)
    {
        if (!double.IsFinite(targetLevelMetres))
            throw new ArgumentOutOfRangeException(nameof(targetLevelMetres));

        double clamped = Math.Clamp(targetLevelMetres, 0, Hmax);
        _trueLevelCalibrationOffset += clamped - LevelTrue;
        LevelTrue = clamped;
    }

    public void ResetDynamicState()
    {
        LevelTrue = 0;
        LevelDeltaFalse = 0;
        _trueLevelCalibrationOffset = 0;
        _prevP_bar = double.NaN;
        _pFilt_bar = double.NaN;
        _prevFeed = double.NaN;
        _prevTfeed = double.NaN;
        _mFeedFilt = 0;
        _TfeedFilt = 0;
        _TsatC_last = 100.0;
    }

    /// <summary>
    /// The default Volume 0.2 m³ and Area 0.2 m² give 1.0 m; a non-positive Area gives 0, which
    /// pins every clamped level at 0.
    /// </summary>
    public double Hmax => Area > 0 ? Volume / Area : 0.0;
    public double GetTsat() => _TsatC_last;
    public void AddEvaporationHeat(double Q_kW, double dt_s)
    {
    }

    /// <summary>
    /// x is the quality used both for the liquid share of mTotal and for the gate that peaks at x =
    /// 0.5. With a non-positive dt, Area or Volume the step returns and changes no state.
    /// </summary>
    public void Step(double dt, double Pbar, double x, double mTotal, double mFeed, double Tfeed, double? liquidSpecificVolumeCubicMetresPerKg = null)
    {
        if (dt <= 0.0 || Area <= 0.0 || Volume <= 0.0) return;

        // Saturation at current pressure
        SatAtP(Pbar, out double TsatC, out double vf, out double vg, out double hf, out double hg, out double rhol, out double rhog, out double hfg_kJkg, out double cpl_kJkgK);
        // A null or near-zero override fails this pattern, so the saturated-liquid density from
        // SatAtP stays in use.
        if (liquidSpecificVolumeCubicMetresPerKg is > 1e-9)
            rhol = 1.0 / liquidSpecificVolumeCubicMetresPerKg.Value;
        _TsatC_last = TsatC;

        // ------------------
        // 1) Geometric part
        // ------------------
        double mLiquid = Math.Max(0.0, mTotal * (1.0 - x));
        // Caps the liquid so that more mass than the dome can hold at this density never lifts the
        // level above Hmax.
        double mCap_kg = rhol * Math.Max(0.0, Volume); // liquid mass the dome can hold

        // Effective liquid mass inside the dome
        double mLiq_eff = Math.Min(InventoryFrac * mLiquid, mCap_kg);
        double Vliq_geo = mLiq_eff / Math.Max(MIN, rhol);

        double LevelG = Vliq_geo / Area;
        // Example: mTotal 100 kg, x 0.5, rhol 900 kg/m³, Area 0.2 m² gives 50 kg, 0.0556 m³ and a
        // level of 0.278 m before the offset.
        LevelTrue = Math.Clamp(LevelG + _trueLevelCalibrationOffset, 0, Hmax);

        // -----------------------------
        // 2) Pressure-change contribution
        // -----------------------------
        double qT_dPdt = 0.0;
        double P_for_ddt = Pbar;
        // First-order low-pass; the first call seeds the filter with the raw pressure so it does
        // not ramp from zero. Example: dt 0.1 s with TauPressure 0.35 s gives a ≈ 0.286, and dt ≥
        // TauPressure passes Pbar through unfiltered.
        if (SmoothPressure)
        {
            if (double.IsNaN(_pFilt_bar)) _pFilt_bar = Pbar;
            double a = Math.Clamp(dt / Math.Max(0.001, TauPressure), 0.0, 1.0);
            _pFilt_bar = _pFilt_bar + a * (Pbar - _pFilt_bar);
            P_for_ddt = _pFilt_bar;
        }
        // _prevP_bar is set only at the end of a step, so the first step after a reset has no
        // pressure term.
        if (!double.IsNaN(_prevP_bar))
        {
            double dPdt = (P_for_ddt - _prevP_bar) / Math.Max(MIN, dt); // bar/s
            double dTsat_dP = DTsat_dP(P_for_ddt); // °C/bar (finite-diff)
            qT_dPdt = dTsat_dP * dPdt;                 // °C/s (negative on evacuation)
        }

        // -------------------------------------------------
        // 3) Swell/shrink factors (ΔP-gated and quality-gated)
        // -------------------------------------------------
        double gateQ = GateByQuality
            ? Math.Max(0.0, 1.0 - Math.Abs(x - 0.5) / 0.5)
            : 1.0;

        // FLASH-SWELL: only on depressurization, strongest near x = 0.5, decays with |x-0.5|
        double qT_flash_eff = 0.0;
        // Flashing needs a falling saturation temperature; gateQ scales it linearly from 1 at x =
        // 0.5 down to 0 at x = 0 or 1, e.g. 0.5 at x = 0.25.
        if (qT_dPdt < 0.0)
        {
            // cp/hfg times the cooling rate of saturation gives the fraction of liquid flashing
            // per second.
            double flashFrac = cpl_kJkgK / Math.Max(MIN, hfg_kJkg) * -qT_dPdt; // 1/s: liquid fraction flashing
            double mFlashBase = FlashImpactFrac * mLiq_eff;
            qT_flash_eff = ZetaFlash * mFlashBase * flashFrac * gateQ; // kg/s
        }

        // FEED-SHRINK: if feed is cooler than saturation, thermally shrink liquid
        double mFeed_scaled = FeedImpactFrac * mFeed;
        // Same clamped weight scheme as the pressure filter, using TauDeriv.
        double dtTs = Math.Clamp(dt / Math.Max(0.001, TauDeriv), 0.0, 1.0);
        // On the first step the filters start at the current feed flow and temperature, so the
        // derivatives below begin at zero.
        if (double.IsNaN(_prevFeed))
        {
            _mFeedFilt = mFeed_scaled;
            _TfeedFilt = Tfeed;
        }
        _mFeedFilt = _mFeedFilt + dtTs * (mFeed_scaled - _mFeedFilt);
        _TfeedFilt = _TfeedFilt + dtTs * (Tfeed - _TfeedFilt);

        // The rates come from successive filtered values, not raw inputs, which damps noisy feed
        // signals.
        double dFeed_dt = double.IsNaN(_prevFeed) ? 0.0 : (_mFeedFilt - _prevFeed) / Math.Max(MIN, dt);   // kg/s
        double dTfeed_dt = double.IsNaN(_prevTfeed) ? 0.0 : (_TfeedFilt - _prevTfeed) / Math.Max(MIN, dt); // °C/s

        // These are stored only after both derivatives are taken, because storing them earlier
        // would make each rate zero.
        _prevFeed = _mFeedFilt;
        _prevTfeed = _TfeedFilt;

        double qT_feed_eff = 0.0;
        // Shrink needs a positive scaled feed that is colder than saturation.
        if (Tfeed < TsatC && mFeed_scaled > 0.0)
        {
            double deltaT_air = Math.Max(0.0, TsatC - Tfeed);
            // Example: Tsat 180 °C, feed 160 °C, DTrefFeed 40 °C gives C_f 0.5; there is no upper
            // cap, so a 80 °C gap gives 2.
            double C_f = deltaT_air / Math.Max(1.0, DTrefFeed);  // fraction of full shrink at current feed temperature

            // Temperature-based shrink (steady driver)
            double qT_thermal = ZetaFeed * mFeed_scaled * (cpl_kJkgK / Math.Max(MIN, hfg_kJkg)) * C_f * gateQ;

            // When set, the steady thermal shrink applies only in proportion to how quickly feed
            // flow changes or feed temperature drops, clamped to 0..1.
            if (ShrinkOnDynamicsOnly)
            {
                // ---- Gate factors based on *rates* (0..1) ----
                // Term A (feed flow rate ratio)
                double fRateGateA = Math.Abs(dFeed_dt) * TauDeriv / Math.Max(MIN, mFeed_scaled);

                // Term B (ΔT temporal): 
                double C_thermal_time = Math.Max(0.0, -dTfeed_dt) * TauDeriv / Math.Max(1.0, deltaT_air);

                // Combine to a single dynamic rate-gate in [0,1]
                double fRateFactor = Math.Clamp(fRateGateA + C_thermal_time, 0.0, 1.0);

                qT_feed_eff = qT_thermal * fRateFactor; // base thermal shrink modulated by transient rates
            }
            else
            {
                // Thermal-only behaviour
                qT_feed_eff = qT_thermal;
            }
        }

        // -----------------------
        // 4) Combine to level fld
        // -----------------------
        double dLevel_dt_target = (qT_flash_eff - qT_feed_eff) * vg / Area;

        // The net flash-minus-shrink mass rate turns into volume through vapour specific volume,
        // then into level over Area. The false level then relaxes with TauFalse, so a steady
        // target rate r settles at r·TauFalse.
        double dFalse_dt = dLevel_dt_target - LevelDeltaFalse / Math.Max(0.001, TauFalse);

        LevelDeltaFalse += dFalse_dt * dt;
        // Explicit Euler step, then a hard cap to ±FalseMax.
        LevelDeltaFalse = Math.Clamp(LevelDeltaFalse, -FalseMax, FalseMax);

        // Stores the same value (filtered or raw) that the derivative used, so the next difference
        // is on a consistent basis.
        _prevP_bar = P_for_ddt;
    }
    private void SatAtP(double Pbar, out double TsatC, out double vf, out double vg, out double hf, out double hg, out double rhol, out double rhog, out double hfg_kJkg, out double cpl_kJkgK)
    {
 
        // Each UpdateP/UpdateTX overwrites the shared Water state, so every value is read straight
        // after its own update.
        water.UpdateP(Pressure.FromBars(Pbar));
        TsatC = water.SaturationTemperature.Convert(PhysicalUnits.Celsius).Value;

        // Evaluate liquid at Tsat (x=0) and vapor at Tsat (x=1)
        PhysicalValue Tsat = ThermodynamicTemperature.FromCelsius(TsatC);

        // liquid
        water.UpdateTX(Tsat, 0.0);
        vf = water.SpecificVolume.Convert(PhysicalUnits.CubicMetrePerKilogram).Value;
        hf = water.SpecificEnthalpy.Convert(PhysicalUnits.KilojoulePerKilogram).Value;
        rhol = 1.0 / Math.Max(EPS, vf);

        // vapor
        water.UpdateTX(Tsat, 1.0);
        vg = water.SpecificVolume.Convert(PhysicalUnits.CubicMetrePerKilogram).Value;
        hg = water.SpecificEnthalpy.Convert(PhysicalUnits.KilojoulePerKilogram).Value;
        rhog = 1.0 / Math.Max(EPS, vg);

        // A floor on hfg keeps cp/hfg finite near the critical point, where hg and hf converge.
        hfg_kJkg = Math.Max(MIN, hg - hf);

        // Liquid cp at Tsat: finite difference of hf over a small ΔT 
        cpl_kJkgK = CpLiquidAtTsat(TsatC);
    }

    /// <summary>
    /// Central difference of saturated-liquid enthalpy over ±0.2 °C, clamped to 0.5..8 kJ/(kg·K).
    /// </summary>
    double CpLiquidAtTsat(double TsatC)
    {
        double dT = 0.2; // °C
        double T1 = TsatC - dT;
        double T2 = TsatC + dT;

        PhysicalValue T1p = ThermodynamicTemperature.FromCelsius(T1);
        water.UpdateTX(T1p, 0.0);
        double h1 = water.SpecificEnthalpy.Convert(PhysicalUnits.KilojoulePerKilogram).Value;

        PhysicalValue T2p = ThermodynamicTemperature.FromCelsius(T2);
        water.UpdateTX(T2p, 0.0);
        double h2 = water.SpecificEnthalpy.Convert(PhysicalUnits.KilojoulePerKilogram).Value;

        double cp = (h2 - h1) / (2.0 * dT); // kJ/kg/K
        return Math.Max(0.5, Math.Min(8.0, cp));
    }

    // Slope in °C/bar at current pressure
    double DTsat_dP(double Pbar)
    {
        // The step is 0.1% of the pressure with a floor of 0.0001 bar, e.g. 0.01 bar at 10 bar.
        double dP = Math.Max(0.0001, Math.Abs(Pbar) * 0.001);
        water.UpdateP(Pressure.FromBars(Pbar + dP));
        double T1 = water.SaturationTemperature.Convert(PhysicalUnits.Celsius).Value;

        double PM = Math.Max(1e-6, Pbar - dP);
        water.UpdateP(Pressure.FromBars(PM));
        double T2 = water.SaturationTemperature.Convert(PhysicalUnits.Celsius).Value;

        return (T1 - T2) / (2.0 * dP);
    }

    /// <summary>
    /// Snapshot of only the level state; pressure and feed filters are not included.
    /// </summary>
    internal sealed record StepState
    {
        public required double LevelTrue { get; init; }
        public required double LevelDeltaFalse { get; init; }
        public required double _trueLevelCalibrationOffset { get; init; }
    }
}
