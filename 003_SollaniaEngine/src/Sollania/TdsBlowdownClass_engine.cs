/*
 * Simulates dissolved solids in a boiler's liquid under a blowdown controller that sets a drain
 * flow to hold TDS near a setpoint. Step derives ppm from the stored solids mass, adds optional
 * Gaussian noise and computes a steady-state feed-forward flow. Manual, continuous PI or
 * intermittent hysteresis logic then picks a command, which passes through a first-order lag and a
 * rate limit before the solids balance is integrated. CaptureStepState and RestoreStepState
 * snapshot the mutable state, including the random cursor, so a step can be replayed with
 * identical noise. WaterFeedClass only stores two temperatures written from outside.
 */
using System;

namespace Sollania
{
    /// <summary>
    /// 闭环吹污控制器（支持间歇/连续、回差、最小开阀时长、测量噪声、记忆体），绘图友好：ppm 单位。
    /// 质量守恒近似：dMsol/dt = Qa*SAT_FEED_frac - Qblow*frac(liquidMass)
    /// TDS_ppm = 1e6 * Msol/liquidMass；电导 = TDS_ppm * CondSlope。
    /// </summary>
    public sealed class TdsBlowdownClass
    {
        // ====== 配置参数（默认值） ======
        public bool AutoEnabled { get; set; } = true;        // 自动调节开关
        public bool IntermittentMode { get; set; } = true;   // 吹污模式：true=间歇；false=连续
        public double TdsFeed_ppm { get; set; } = 200;       // 给水/回用水 TDS（ppm）
        public double TdsSetpoint_ppm { get; set; } = 1500;  // 目标 TDS 设定（ppm）
        public double TdsBand_ppm { get; set; } = 100;       // 控制死区（±band）
        public double MaxBlowdown_kg_s { get; set; } = 1.0;  // 最大允许排水（kg/s）
        public double MinBlowdown_kg_s { get; set; } = 0.0;  // 最小排水（连续模式下限值）
        public double Intermit_MinOpen_s { get; set; } = 3;  // 最小开阀时间（间歇模式）
        public double Kp { get; set; } = 0.02;               // 比例增益（连续控制用）
        public double Ki { get; set; } = 0.00005;            // 积分增益（连续控制用）
        public bool IntermitUseDynamicQ { get; set; } = false;
        public double Intermit_Q_factor { get; set; } = 2.0;      // Q=factor*Qss（回退到稳态时）
        public double Intermit_Q_kg_s { get; set; } = 1.0;        // 固定开阀流量（kg/s）
        public bool IntermitUseMixedQ { get; set; } = false;      // 是否启用融合公式
        public double IntermitBlendAlpha { get; set; } = 0.5;     // 融合权重: Qeff = α*Q_fix + (1-α)*Q_dyn
        public double Intermit_Q_min_kg_s { get; set; } = 0.0;    // 开阀时的设定下限
        /// <summary>
        /// NaN means no extra cap, so the cap falls back to MaxBlowdown_kg_s; any other value is
        /// combined with MaxBlowdown_kg_s by Math.Min, so it can only lower the ceiling.
        /// </summary>
        public double Intermit_Q_cap_kg_s { get; set; } = double.NaN; // 叠加：对 Q 的上限（不覆盖其他夹紧）
        public double ValveTau_s { get; set; } = 0.3;        // 阀芯一阶滞后时间常数
        /// <summary>
        /// Scaled by MaxBlowdown_kg_s and dt into an absolute step limit: 5 × 1.0 kg/s × 0.1 s
        /// allows at most 0.5 kg/s of change per step.
        /// </summary>
        public double ValveSlew_per_s { get; set; } = 5;   // 视为“每秒可提升的相对带宽” 
        public double CondSlope_uS_per_ppm { get; set; } = 2.0; // 电导率随 TDS 线性近似
        public double SensorNoise_ppmRms { get; set; } = 0.0;     // 测量噪声 RMS（ppm），0=关闭

        // ====== 运行时状态 ======
        private double _Msol_kg;    // 记忆体：锅内固体量 kg
        private double _integral;   // 连续模式的积分项
        private double _valveEff_kg_s; // 阀位执行后的等效 kg/s
        private double _remainOpen_s;  // 间歇最小开阀剩余时间
        private const double Epsilon = 1e-12;
        /// <summary>
        /// The fixed seed makes the noise sequence repeat from run to run; its position is what
        /// CaptureStepState records.
        /// </summary>
        private readonly TransactionalRandom _rng = new(12345);

        /// <summary>
        /// Beyond the runtime fields, only the feed TDS and the auto flag are captured; other
        /// configuration properties survive a restore unchanged.
        /// </summary>
        internal TdsBlowdownClass.StepState CaptureStepState() => new()
        {
            FeedConcentrationPpm = TdsFeed_ppm,
            _Msol_kg = _Msol_kg,
            _integral = _integral,
            _valveEff_kg_s = _valveEff_kg_s,
            _remainOpen_s = _remainOpen_s,
            AutoEnabled = AutoEnabled,
            RandomCursor = _rng.Capture(),
        };
        internal void RestoreStepState(TdsBlowdownClass.StepState state)
        {
            TdsFeed_ppm = state.FeedConcentrationPpm; _Msol_kg = state._Msol_kg; _integral = state._integral;
            _valveEff_kg_s = state._valveEff_kg_s; _remainOpen_s = state._remainOpen_s;
            AutoEnabled = state.AutoEnabled; _rng.Restore(state.RandomCursor);
        }
        public void Reset(double liquidMass_kg, double initialTds_ppm)
        {
            // Seeds the solids mass from a starting concentration: 2000 kg at 1500 ppm gives
            // 1.5e-3 × 2000 = 3 kg.
            _Msol_kg = Math.Max(0, PpmToFrac(initialTds_ppm) * Math.Max(liquidMass_kg, Epsilon));
            _integral = 0; _valveEff_kg_s = 0; _remainOpen_s = 0;
        }

        /// <summary>
        /// 步进：返回阀位等效排水与遥测。
        /// </summary>
        public (double effectiveBlow, BlowdownTelemetry t) Step(
            double dt_s,
            double liquidMass_kg,          // 当前液相质量 (kg)
            double Qa_kg_s,             // 给水或冷凝水流量 kg/s
            double Qblow_manual_kg_s,      // 手动给定的“需求”排水（若启用自动则被覆盖）
            double carryoverLiq_kg_s = 0,  // 液滴携带造成的“物理去除”
            double otherLiquidLoss_kg_s = 0 // 其它机制引起的轻微液体减少
            )
        {
            // Floors keep the later division by liquid mass finite and stop negative flows from
            // adding solids or liquid.
            dt_s = Math.Max(dt_s, 1e-6);
            liquidMass_kg = Math.Max(liquidMass_kg, Epsilon);
            Qa_kg_s = Math.Max(Qa_kg_s, 0);
            carryoverLiq_kg_s = Math.Max(carryoverLiq_kg_s, 0);
            otherLiquidLoss_kg_s = Math.Max(otherLiquidLoss_kg_s, 0);
            // 1) 质量分数与 TDS(ppm)
            var x = _Msol_kg / liquidMass_kg;      // 无量纲
            var tds_ppm = FracToPpm(x);            // ppm

            // 2) 传感：噪声
            var measured_ppm = tds_ppm + (SensorNoise_ppmRms > 0 ? NextGaussian(0, SensorNoise_ppmRms) : 0.0);
            // Only the reported conductivity is floored at zero; measured_ppm itself can go
            // negative under noise and still drives the controller.
            var measured_uS = Math.Max(0, measured_ppm * CondSlope_uS_per_ppm);

            // 3) 目标需去除的固体流（携带与其它液体损失都会近似带走固体）
            double liquidRemoval_kg_s = carryoverLiq_kg_s + otherLiquidLoss_kg_s;

            // 4) 稳态吹污需求（功能侧）
            double sp_eff = Math.Max(1.0, IntermittentMode ? (TdsSetpoint_ppm - 0.5 * TdsBand_ppm) : TdsSetpoint_ppm);
            // With Qa = 2 kg/s, feed 200 ppm, target 1450 ppm and no other removal: 2 × 200e-6 /
            // 1450e-6 ≈ 0.276 kg/s.
            double Qss = SteadyBlowdown(Qa_kg_s, TdsFeed_ppm, sp_eff, liquidRemoval_kg_s);

            // 5) 控制器
            double Qcmd; // 控制器给出的“期望排水”
            if (!AutoEnabled)
            {
                Qcmd = Clamp(Qblow_manual_kg_s, MinBlowdown_kg_s, MaxBlowdown_kg_s);
                _integral = 0; // 非自动时积分归零，防止打开自动瞬间跳变
            }
            else if (!IntermittentMode)
            {
                // —— 连续（闭环）：PI —— 
                double err = (measured_ppm - TdsSetpoint_ppm); // 正：偏高需要排更多
                // The error uses the raw setpoint, not the band midpoint; measured 1600 ppm gives
                // err = 100 and Kp × err = 2 kg/s, which saturates at the 1.0 kg/s default
                // maximum.
                double u = Qss + Kp * err + _integral;         // 前馈 + PI
                Qcmd = Clamp(u, MinBlowdown_kg_s, MaxBlowdown_kg_s);

                // —— 积分 + 抗饱和（当输出饱和且误差会继续推进饱和时，不积分）——
                double dI = Ki * err * dt_s;
                // Windup is judged on the unclamped u, so the integral still moves whenever the
                // new error would pull the output back out of saturation.
                if (!((u >= MaxBlowdown_kg_s && dI > 0) || (u <= MinBlowdown_kg_s && dI < 0)))
                    _integral += dI;
            }
            else
            {
                // —— 间歇（BD-1）：回差 + 最小开阀时长 ——
                _integral = 0;
                double spHigh = TdsSetpoint_ppm;
                // Hysteresis: the valve opens once measured TDS reaches the setpoint and may stay
                // open only while it remains above setpoint − band (1400 ppm by default).
                double spLow = Math.Max(0.0, TdsSetpoint_ppm - TdsBand_ppm);
                // 触发开阀
                if (measured_ppm >= spHigh) _remainOpen_s = Math.Max(_remainOpen_s, Intermit_MinOpen_s);

                // Both conditions must hold, so the valve closes once the timer runs out, even
                // above spLow, unless a reading at or above the setpoint refreshes the timer.
                bool shouldOpen = (_remainOpen_s > 0) && (measured_ppm > spLow);
                // === 可切换的 Q 计算（开阀时） ===
                double Q_fix = Intermit_Q_kg_s;                               // 方案1
                // Both candidates are computed every step; Q_dyn is used only when a flag selects
                // it.
                double Q_dyn = Clamp(Intermit_Q_factor * Qss, MinBlowdown_kg_s, MaxBlowdown_kg_s);   // 方案2
                double Qcand = Q_fix;
                if (IntermitUseDynamicQ)
                    Qcand = Q_dyn;

                // Blending overrides the dynamic-Q choice: α = 0.5, Q_fix = 1.0 and Q_dyn = 0.55
                // give 0.775 kg/s.
                if (IntermitUseMixedQ)
                {
                    double a = Clamp(IntermitBlendAlpha, 0.0, 1.0);
                    Qcand = a * Q_fix + (1.0 - a) * Q_dyn;
                }

                // 先按物理上限对 Q 做限幅（不直接写进 Clamp(...)）
                double Qcap = double.IsNaN(Intermit_Q_cap_kg_s)
                                ? MaxBlowdown_kg_s
                                : Math.Min(Intermit_Q_cap_kg_s, MaxBlowdown_kg_s);

                // 再配“设定下限”，并用最终可用范围做统一 Clamp（上限包含 Cap）
                double Qset = Math.Max(Qcand, Intermit_Q_min_kg_s);

                 // If Qcap lies below MinBlowdown_kg_s, Clamp returns Qcap, because the upper
                 // bound is applied last.
                 Qcmd = shouldOpen
                     ? Clamp(Qset, MinBlowdown_kg_s, Qcap)
                     : 0.0;

                // The timer counts down after the open decision, so a refresh to 3 s with dt = 1 s
                // keeps the valve open for three steps unless TDS drops to spLow first.
                _remainOpen_s = Math.Max(0.0, _remainOpen_s - dt_s);
                // A closed valve's 0 is raised here to MinBlowdown_kg_s, so a nonzero minimum
                // keeps some flow even between bursts.
                Qcmd = Clamp(Qcmd, MinBlowdown_kg_s, MaxBlowdown_kg_s);
            }
            double Qcmd_clamped = Clamp(Qcmd, MinBlowdown_kg_s, MaxBlowdown_kg_s);

            // 6) 执行器（阀芯）动态
            double maxDelta = ValveSlew_per_s * MaxBlowdown_kg_s * dt_s; // 速率限幅（避免开阀度突跃）
            // dt = 0.1 s with τ = 0.3 s gives α = 1 − e^(−0.333) ≈ 0.283 of the gap closed per
            // step, before the slew limit applies.
            double alpha = 1.0 - Math.Exp(-dt_s / Math.Max(ValveTau_s, 1e-6)); // 一阶滞后系数
            double valve_target = _valveEff_kg_s + (Qcmd_clamped - _valveEff_kg_s) * alpha;
            _valveEff_kg_s = Slew(_valveEff_kg_s, valve_target, maxDelta);
            _valveEff_kg_s = Clamp(_valveEff_kg_s, MinBlowdown_kg_s, MaxBlowdown_kg_s);

            // 7) 固体与液体积分 
            // 入口带入的固体（给水中的盐）
            var mFeed_in_kg_s = PpmToFrac(TdsFeed_ppm) * Qa_kg_s;          // kg/s

            // 排污+携带等液体损失实际去除的固体
            var mSolDeplete_kg_s = x * (_valveEff_kg_s + liquidRemoval_kg_s); // kg/s

            // 固体积分
            var dMsol = (mFeed_in_kg_s - mSolDeplete_kg_s) * dt_s;
            // Removal uses the concentration from the start of the step (explicit Euler), so a
            // large dt can overshoot; the floor stops the mass going negative.
            _Msol_kg = Math.Max(0, _Msol_kg + dMsol);
            // 8) 遥测
            var tel = new BlowdownTelemetry(
                tds_ppm,
                measured_uS,
                _Msol_kg,
                Qcmd,
                _valveEff_kg_s,         // 阀芯“实际执行”值
                Qss,
                Qa_kg_s,
                carryoverLiq_kg_s,
                (tds_ppm > TdsSetpoint_ppm + TdsBand_ppm * 0.5),
                (tds_ppm < Math.Max(0.0, TdsSetpoint_ppm - TdsBand_ppm * 1.5))
            );

            // The returned flow is the lagged valve value, not the command; the telemetry's
            // high/low flags compare the true ppm, not the noisy reading, against setpoint + 0.5
            // band and setpoint − 1.5 band.
            return (_valveEff_kg_s, tel);
        }

        // ====== 公有工具（可外部调用） ======
        internal double SolidsMassKg => _Msol_kg;
        /// <summary>
        /// Replaces the solids mass with an explicit-Euler prediction built from caller-supplied
        /// flows; inputs are not floored as in Step.
        /// </summary>
        internal void ConfirmAcceptedSolids(double beforeKg, double liquidBeforeKg, double dt,
            double feedKgS, double blowdownKgS, double carryoverKgS)
        {
            var predicted = beforeKg + dt * (feedKgS * TdsFeed_ppm * 1e-6 - beforeKg / liquidBeforeKg * (blowdownKgS + carryoverKgS));
            // Zero liquid mass always ends here as NaN or infinity, so the throw leaves _Msol_kg
            // unchanged.
            if (!double.IsFinite(predicted) || predicted < 0) throw new InvalidOperationException("Rejected TDS solids boundary.");
            _Msol_kg = predicted;
        }

        /// <summary>稳态吹污流量：维持 TDS&lt;=target 所需的最小排放（公式：(Qa*C_feed - C_target*Qothers)/C_target），夹紧非负。</summary>
        public static double SteadyBlowdown(double Qa_kg_s, double TdsFeed_ppm, double TdsTarget_ppm, double QremoveOthers_kg_s = 0)
        {
            var cfeed = PpmToFrac(TdsFeed_ppm);
            var ctarget = PpmToFrac(TdsTarget_ppm);
            // A target at or below 1e-6 ppm returns zero flow instead of dividing by it.
            if (ctarget <= Epsilon) return 0;
            // Other liquid losses already carry solids away at the target concentration, so they
            // reduce the required blowdown, and the result is zero once they suffice.
            return Math.Max(0, (Qa_kg_s * cfeed - (ctarget * Math.Max(0, QremoveOthers_kg_s))) / ctarget);
        }

        // ====== 私有工具 ======
        private static double Clamp(double v, double lo, double hi) => Math.Min(Math.Max(v, lo), hi);
        private static double PpmToFrac(double ppm) => Math.Max(0, ppm) * 1e-6;
        private static double FracToPpm(double frac) => Math.Max(0, frac) * 1e6;
        private static double Slew(double y, double target, double maxDelta)
        {
            // 速率限幅
            var dy = target - y;
            // Targets within maxDelta are reached exactly, so the valve settles without
            // oscillating around the target.
            if (Math.Abs(dy) <= maxDelta) return target;
            return y + Math.Sign(dy) * maxDelta;
        }

        // Box-Muller（简便起见自己生成标准正态）
        private double NextGaussian(double mu, double sigma)
        {
            // 两个 (0,1] 区间的均匀随机数
            double u1 = 1.0 - _rng.NextDouble();
            double u2 = 1.0 - _rng.NextDouble();
            // Only the sine branch of the pair is used, so each noisy step consumes two random
            // draws.
            return mu + sigma *
                        Math.Sqrt(-2.0 * Math.Log(u1)) *
                        Math.Sin(2.0 * Math.PI * u2);
        }

        /// <summary>
        /// Property names mirror the private fields so capture and restore map one-to-one.
        /// </summary>
        internal sealed record StepState
        {
            public required double FeedConcentrationPpm { get; init; }
            public required double _Msol_kg { get; init; }
            public required double _integral { get; init; }
            public required double _valveEff_kg_s { get; init; }
            public required double _remainOpen_s { get; init; }
            public required bool AutoEnabled { get; init; }
            public required int RandomCursor { get; init; }
        }
    }

    // 以下为给水温度模型
    public sealed class WaterFeedClass
    {
        private double _tank;
        private double _feed;

        /// <summary>
        /// Capture and restore copy both temperatures as a pair; no other state exists here.
        /// </summary>
        internal WaterFeedClass.StepState CaptureStepState() => new(_tank, _feed);
        internal void RestoreStepState(WaterFeedClass.StepState state) { _tank = state.Tank; _feed = state.Feed; }
        /// <summary>
        /// Both temperatures start equal; they change only through the setters or a restore.
        /// </summary>
        public void Reset(double temperatureC)
        {
            _tank = temperatureC;
            _feed = temperatureC;
        }

        /// <summary>
        /// The inlet temperature is simply the stored tank value, with no heat model applied.
        /// </summary>
        public double GetFeedInletTempC()
        {
            return _tank;
        }
        public double GetFeedOutletTempC()
        {
            return _feed;
        }

        public void SetTankTemperatureC(double temperatureC)
        {
            _tank = temperatureC;
        }
        public void SetFeedOutletTempC(double temperatureC)
        {
            _feed = temperatureC;
        }

        internal record StepState(double Tank, double Feed);
    }
}
