/*
 * Tests drive a simulation engine through its host on a clock that moves only when a test steps
 * it. StartHostAsync builds the engine and host, SendAsync wraps each command in an envelope, and
 * AdvanceAsync steps the clock and returns the last published snapshot. Every test starts its own
 * host and disposes it, so no state carries from one test to another. The tests cover firing
 * against an unfired baseline, rejected actuator values, configuration validation paths, lifecycle
 * transitions, pause and reset, attemperator authority, the water-level PID and the feedwater
 * tank.
 */
using Sollania.Contracts.Commands;
using Sollania.Contracts.Lifecycle;
using Sollania.Contracts.Snapshots;
using Sollania.Contracts.Zonal;
using Sollania.Engine.Hosting;
using Sollania.Engine.Hosting.RemotePlant;
using Sollania.Engine.Validation;

namespace Sollania.Tests;

public class EngineTests
{
    // Composed as the program composes it, with the clock stepped by the test.
    private static async Task<SimulationEngineHost> StartHostAsync(ZonalPlantConfiguration? configuration = null)
    {
        // The same 0.02 s step goes to both the engine and the host options. At that step, 1000
        // steps cover 20 simulated seconds and 5000 steps cover 100.
        var engine = new SimulationEngine(plant: null, fixedStepSeconds: 0.02,
            initialZonalConfiguration: configuration ?? ZonalEducationalReferenceProfile.CreateDefault());
        // With ManualClock set, the tests move time only through AdvanceOneStepAsync. That is why
        // a paused host can be stepped and still be checked for an unchanged StepIndex.
        var host = new SimulationEngineHost(new SimulationEngineHostOptions
        {
            FixedStepSeconds = 0.02,
            ManualClock = true,
            RemotePlant = new RemotePlantHostOptions { Enabled = false },
        }, engine);
        // The host is started here, before any command is sent or any step is taken.
        await host.StartHostAsync();
        return host;
    }

    private static async Task<EngineCommandResult> SendAsync(SimulationEngineHost host, EngineCommand command) =>
        await host.SendCommandAsync(EngineCommandEnvelope.Create(command));

    private static async Task<EngineSnapshot> AdvanceAsync(SimulationEngineHost host, int steps)
    {
        // Taking the current snapshot first means a call with zero steps still returns a snapshot
        // rather than nothing.
        EngineSnapshot snapshot = host.GetSnapshot();
        for (int i = 0; i < steps; i++)
            snapshot = await host.AdvanceOneStepAsync();
        return snapshot;
    }

    /// <summary>
    /// Each call builds a fresh host, so the fired and unfired runs are independent. The start and
    /// fuel commands are asserted to succeed before any step, so a refused command fails here and
    /// not in a later comparison.
    /// </summary>
    private static async Task<EngineSnapshot> RunAsync(double baseFuelKgPerSecond, int steps)
    {
        await using var host = await StartHostAsync();
        Assert.True((await SendAsync(host, new StartSimulationCommand())).Succeeded);
        Assert.True((await SendAsync(host, new SetActuatorCommand(EngineActuatorId.FuelFlowBase, baseFuelKgPerSecond))).Succeeded);
        return await AdvanceAsync(host, steps);
    }

    [Fact]
    public async Task FiredBurnerHeatsFurnaceAndDrumAndPublishesAValidSnapshot()
    {
        // Both runs last 1000 steps and differ only in base fuel flow: 22.5 kg/s against zero.
        EngineSnapshot fired = await RunAsync(22.5, 1000);
        EngineSnapshot unfired = await RunAsync(0.0, 1000);

        Assert.Equal(EngineLifecycleState.Running, fired.Lifecycle);
        Assert.Empty(ZonalSnapshotValidator.ValidateEngineSnapshot(fired));
        // A recovery train that names one stage twice is reported, not thrown.
        var recovery = fired.ZonalPlant.HeatRecovery;
        // The record copy changes only the ordered stages and leaves the fired snapshot untouched.
        // The copy is checked with Validate on the plant snapshot, not with
        // ValidateEngineSnapshot.
        var repeatedStage = fired.ZonalPlant with
        {
            HeatRecovery = recovery with { OrderedStages = [recovery.OrderedStages[0], recovery.OrderedStages[0]] }
        };
        Assert.NotEmpty(ZonalSnapshotValidator.Validate(repeatedStage));
        Assert.True(fired.Combustion.ChemicalPowerKw > 0.0);
        // The thresholds are margins over the unfired run: at least 300 °C more in the furnace and
        // at least 2 °C more in the process.
        Assert.True(fired.Combustion.FurnaceTemperatureC > unfired.Combustion.FurnaceTemperatureC + 300.0);
        Assert.True(fired.Process.TemperatureC > unfired.Process.TemperatureC + 2.0);
        // The pressure ceiling the program's gauges take from the operational projection.
        var operational = OperationalConfigurationProjection.Create(ZonalEducationalReferenceProfile.CreateDefault());
        // InRange is inclusive at both ends, so the fired pressure must be no lower than the
        // unfired pressure and no higher than MaxPressure.
        Assert.InRange(fired.Process.PressureAbsoluteBar, unfired.Process.PressureAbsoluteBar, operational.Boiler.MaxPressure);
    }

    [Fact]
    public async Task ActuatorValueOutOfRangeIsRejectedAndLeavesTheActuatorsUnchanged()
    {
        await using var host = await StartHostAsync();
        await SendAsync(host, new StartSimulationCommand());
        long revision = host.GetSnapshot().ActuatorRevision;

        // 1000 kg/s is sent as a value outside the range the command accepts.
        var result = await SendAsync(host, new SetActuatorCommand(EngineActuatorId.FuelFlowBase, 1000.0));

        Assert.Equal(EngineCommandStatus.Rejected, result.Status);
        Assert.Equal(EngineCommandErrorCode.InvalidValue, result.ErrorCode);
        // An unchanged revision shows the rejected command wrote no actuator value.
        Assert.Equal(revision, result.ActuatorRevision);
    }

    [Fact]
    public async Task BrokenConfigurationIsRefusedWithThePathOfTheFault()
    {
        var profile = ZonalEducationalReferenceProfile.CreateDefault();
        var outlet = profile.SteamOutletSystem;
        // A safety valve set above the steam-water pressure ceiling can never lift.
        var broken = profile with
        {
            SteamOutletSystem = outlet with
            {
                DrumSafetyValve = outlet.DrumSafetyValve with
                {
                    SetPressureKpaAbsolute = profile.SteamWaterSystem.MaximumPressureKpaAbsolute + 1000.0
                }
            }
        };

        await using var host = await StartHostAsync();
        var result = await SendAsync(host, new ValidateZonalConfigurationCommand(broken));
        Assert.Equal(EngineCommandErrorCode.InvalidValue, result.ErrorCode);
        // Assert.Single requires exactly one error, and its text must start with the dotted path
        // of the faulty field followed by a colon.
        Assert.StartsWith("SteamOutletSystem.DrumSafetyValve.SetPressureKpaAbsolute:", Assert.Single(result.Errors));

        // A missing Environment is reported as a required section, not as an internal fault.
        var noEnvironment = await SendAsync(host, new ValidateZonalConfigurationCommand(profile with { Environment = null! }));
        Assert.Equal(EngineCommandErrorCode.InvalidValue, noEnvironment.ErrorCode);
        Assert.Contains(noEnvironment.Errors, error => error.StartsWith("Environment:"));
    }

    [Fact]
    public async Task LifecycleCommandsOutsideTheirStateAreRefused()
    {
        await using var host = await StartHostAsync();

        // Before Start, both the pause command and the attemperator enable command are refused as
        // invalid transitions.
        Assert.Equal(EngineCommandErrorCode.InvalidTransition, (await SendAsync(host, new PauseSimulationCommand())).ErrorCode);
        Assert.Equal(EngineCommandErrorCode.InvalidTransition, (await SendAsync(host, new SetAttemperatorEnabledCommand(true))).ErrorCode);
        await SendAsync(host, new StartSimulationCommand());
        // Once running, resume and reset are both refused, and the closing assertion shows these
        // refusals left the state at Running.
        Assert.Equal(EngineCommandErrorCode.InvalidTransition, (await SendAsync(host, new ResumeSimulationCommand())).ErrorCode);
        Assert.Equal(EngineCommandErrorCode.InvalidTransition, (await SendAsync(host, new ResetSimulationCommand())).ErrorCode);
        Assert.Equal(EngineLifecycleState.Running, host.GetSnapshot().Lifecycle);
    }

    [Fact]
    public async Task PauseFreezesTimeAndResetReturnsAFiredPlantToCold()
    {
        await using var host = await StartHostAsync();
        EngineSnapshot cold = host.GetSnapshot();
        await SendAsync(host, new StartSimulationCommand());
        await SendAsync(host, new SetActuatorCommand(EngineActuatorId.FuelFlowBase, 22.5));
        EngineSnapshot hot = await AdvanceAsync(host, 1000);

        Assert.True((await SendAsync(host, new PauseSimulationCommand())).Succeeded);
        // Fifty steps while paused leave both StepIndex and process temperature equal to the
        // pre-pause values.
        EngineSnapshot paused = await AdvanceAsync(host, 50);
        Assert.Equal(hot.StepIndex, paused.StepIndex);
        Assert.Equal(hot.Process.TemperatureC, paused.Process.TemperatureC);

        Assert.True((await SendAsync(host, new ResetSimulationCommand())).Succeeded);
        EngineSnapshot reset = host.GetSnapshot();
        Assert.Equal(EngineLifecycleState.Ready, reset.Lifecycle);
        Assert.Equal(0.0, reset.SimulationTimeSeconds);
        Assert.Equal(0.0, reset.Actuators.BaseFuelFlowCommandKgPerSecond);
        // The comparison is rounded to 6 decimal places, so reset must restore the cold
        // temperature almost exactly.
        Assert.Equal(cold.Process.TemperatureC, reset.Process.TemperatureC, 6);
        Assert.True(hot.Process.TemperatureC > reset.Process.TemperatureC + 2.0);
        // The fuel valves close with the reset, so the cold restart raises no flameout.
        await SendAsync(host, new StartSimulationCommand());
        // One step after the restart is enough to check the flameout flag.
        Assert.False((await AdvanceAsync(host, 1)).AlarmsAndInterlocks.Flameout);
    }

    [Fact]
    public async Task AttemperatorManualOpeningIsRefusedWhileItsPidOwnsTheValve()
    {
        await using var host = await StartHostAsync();
        await SendAsync(host, new StartSimulationCommand());
        await SendAsync(host, new SetAttemperatorEnabledCommand(true));

        // The manual opening of 0.4 is accepted because the PID is still off at this point.
        Assert.True((await SendAsync(host, new SetAttemperatorManualOpeningCommand(0.4))).Succeeded);
        Assert.True((await SendAsync(host, new SetAttemperatorPidEnabledCommand(true))).Succeeded);
        var refused = await SendAsync(host, new SetAttemperatorManualOpeningCommand(0.2));

        Assert.Equal(EngineCommandErrorCode.AuthorityConflict, refused.ErrorCode);
        // The refused 0.2 never replaces the stored 0.4.
        Assert.Equal(0.4, host.GetSnapshot().Attemperator.Control.ManualOpeningCommandFraction);
    }

    [Fact]
    public async Task WaterLevelPidFillsTheDrumThenHoldsTheFeedValveShut()
    {
        await using var host = await StartHostAsync();
        await SendAsync(host, new StartSimulationCommand());
        await SendAsync(host, new SetFeedwaterPumpEnabledCommand(true));
        await SendAsync(host, new SetControlModeCommand(EngineControlModeId.WaterLevelPid, true));
        // The starting level is read after the PID is switched on but before any step.
        double startLevel = host.GetSnapshot().Process.WaterLevelIndicatedMm;

        // Long enough for the closed feed valve to decay far below any representable flow.
        EngineSnapshot held = await AdvanceAsync(host, 5000);

        Assert.Equal(EngineLifecycleState.Running, held.Lifecycle);
        // After 5000 steps (100 s), the level must have risen by more than 50 mm.
        Assert.True(held.Process.WaterLevelIndicatedMm > startLevel + 50.0);
        Assert.Equal(0.0, held.Actuators.WaterFeedEffective);
    }

    [Fact]
    public async Task FeedPumpDrawsFromATankNearItsLargestAcceptedInventory()
    {
        var profile = ZonalEducationalReferenceProfile.CreateDefault();
        // Volume divided by area gives a 10 m tank (10000 / 1000), with the high level at 9.5 m
        // just below its top.
        await using var host = await StartHostAsync(profile with
        {
            FeedwaterTank = profile.FeedwaterTank with { VolumeCubicMetres = 10000.0, AreaSquareMetres = 1000.0, HighLevelMetres = 9.5, InitialMassKg = 9.0e6 }
        });
        await SendAsync(host, new StartSimulationCommand());
        await SendAsync(host, new SetFeedwaterPumpEnabledCommand(true));
        // The WaterFeed actuator is set to 10.0 once the pump is enabled.
        await SendAsync(host, new SetActuatorCommand(EngineActuatorId.WaterFeed, 10.0));

        EngineSnapshot fed = await AdvanceAsync(host, 100);

        Assert.Equal(EngineLifecycleState.Running, fed.Lifecycle);
        // A positive withdrawal mass after 100 steps shows the pump drew from the enlarged tank
        // while the engine kept running.
        Assert.True(fed.FeedwaterTank.Withdrawal.MassKg > 0.0);
    }
}
