/*
 * Manages three things for the main form: a single reusable Sankey window, a context menu that
 * opens a scope for a chosen plant variable, and tooltips whose text can change while the mouse is
 * over a control. It also turns bare arrow keys into commands for the steam valve and the base
 * fuel flow. ProcessCmdKey and OnKeyDown pass these keys to TryQueueOperationalShortcut, which
 * checks the lifecycle and actuator authority, queues the key and starts one drain task. The drain
 * task handles the keys in order and builds each command from a fresh snapshot. It sends the
 * commands one at a time through ExecuteUiCommandWithPreconditionAsync, which reports failures on
 * the status strip.
 */
using LicenseManager;
using Sollania.Contracts.Commands;
using Sollania.Contracts.Lifecycle;
using Sollania.Contracts.Snapshots;
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Sollania
{
    public partial class MainForm : Form
    {
        private void SankeyBt_Click(object? sender, EventArgs e)
        {
            // The options panel is hidden first, and pending window messages are processed before
            // the Sankey window is reused or created.
            HideOptionsPanel();
            Application.DoEvents();

            // Only one Sankey window is kept. A live instance is brought back instead of opening a
            // second one, and a disposed one is replaced.
            if (_sankeyForm is not null && !_sankeyForm.IsDisposed)
            {
                // Show and Activate do not undo a minimized state, so the window is set back to
                // Normal first.
                if (_sankeyForm.WindowState == FormWindowState.Minimized)
                    _sankeyForm.WindowState = FormWindowState.Normal;

                _sankeyForm.Show();
                _sankeyForm.BringToFront();
                _sankeyForm.Activate();
                return;
            }

            // The window gets the snapshot getter as a delegate, so it can read engine state when
            // it needs it rather than holding one fixed snapshot.
            _sankeyForm = new SankeyForm(GetEngineSnapshot);
            _sankeyForm.FormClosed += SankeyForm_FormClosed;
            // Passing this as the owner keeps the Sankey window tied to the main form.
            _sankeyForm.Show(this);
            _sankeyForm.BringToFront();
        }

        private void SankeyForm_FormClosed(object? sender, FormClosedEventArgs e)
        {
            // The field is cleared only when the closing form is the one still tracked. A late
            // close from an older instance therefore cannot drop the reference to a newer window.
            if (sender is SankeyForm closedForm && ReferenceEquals(_sankeyForm, closedForm))
                _sankeyForm = null;
        }

        private void DisposeSankeyWindow()
        {
            SankeyForm? sankeyForm = _sankeyForm;
            if (sankeyForm is null)
                return;

            // The field is cleared and the handler detached before Close. Closing here then does
            // not run SankeyForm_FormClosed, and the window is never reachable while it is being
            // torn down.
            _sankeyForm = null;
            sankeyForm.FormClosed -= SankeyForm_FormClosed;
            if (!sankeyForm.IsDisposed)
            {
                sankeyForm.Close();
                sankeyForm.Dispose();
            }
        }

        private void ShowScopeForVariable(
            string variableName,
            string displayName,
            string units,
            double? yMin,
            double? yMax,
            string numberFormat = "F1",
            double? markerValue = null)
        {
            GuiSupportClass.DemoMessage();
        }

        private void ShowScopesMenu(Control? parent = null)
        {
            // Snapshot limits and the zonal configuration are read once, when the menu opens.
            // Every menu item's lambda captures these values, so the scales reflect the
            // configuration at menu time, not at click time.
            EngineOperatingLimitsSnapshot limits = GetEngineSnapshot().OperatingLimits;
            Sollania.Contracts.Zonal.ZonalPlantConfiguration zonal = GetActiveZonalConfiguration();
            // Mass flow in kg/s times lower heating value in kJ/kg gives kJ/s, which is kW. For
            // example, 2 kg/s × 10,000 kJ/kg = 20,000 kW of base chemical power.
            double maximumBaseChemicalPowerKw = zonal.Combustion.BaseFuel.MaximumMassFlowKgPerSecond
                                                * zonal.Combustion.BaseFuel.LowerHeatingValueAsReceivedKjPerKg;
            double maximumAssistChemicalPowerKw = zonal.Combustion.AssistFuel.MaximumMassFlowKgPerSecond
                                                  * zonal.Combustion.AssistFuel.LowerHeatingValueAsReceivedKjPerKg;
            double maximumTotalChemicalPowerKw = maximumBaseChemicalPowerKw + maximumAssistChemicalPowerKw;
            // The nominal released-power ceiling weights each fuel's maximum chemical power by its
            // own nominal release efficiency. For example, 20,000 kW × 0.9 + 5,000 kW × 0.8 =
            // 22,000 kW.
            double maximumNominalReleasedPowerKw = maximumBaseChemicalPowerKw
                * zonal.Combustion.DynamicReleaseEfficiency.BaseFuel.NominalReleaseEfficiency
                + maximumAssistChemicalPowerKw
                * zonal.Combustion.DynamicReleaseEfficiency.AssistFuel.NominalReleaseEfficiency;
            // The presented fuel configurations must already be set, because they are dereferenced
            // with the null-forgiving operator to get the unit text of the fuel-flow scales.
            string baseFuelUnit = FuelFlowPresentation.UnitText(_presentedBaseFuelConfiguration!);
            string assistFuelUnit = FuelFlowPresentation.UnitText(_presentedAssistFuelConfiguration!);
            ContextMenuStrip menu = new();
            menu.Items.Add("Fuel flow (base)", null, (s, e) => ShowScopeForVariable(
                "FuelFlowBase",
                "Fuel flow (base)",
                baseFuelUnit,
                0.0,
                GaugeMaximum(PresentBaseFuelFlow(limits.MaximumBaseFuelFlowKgPerSecond)),
                "F1"));
            menu.Items.Add("Fuel flow (assist)", null, (s, e) => ShowScopeForVariable(
                "FuelFlowAssist",
                "Fuel flow (assist)",
                assistFuelUnit,
                0.0,
                GaugeMaximum(PresentAssistFuelFlow(limits.MaximumAssistFuelFlowKgPerSecond)),
                "F1"));
            menu.Items.Add("Air flow (base)", null, (s, e) => ShowScopeForVariable(
                "AirFlowBase",
                "Air flow (base)",
                "m³/s",
                0.0,
                160.0,
                "F2"));
            menu.Items.Add("Air flow (assist)", null, (s, e) => ShowScopeForVariable(
                "AirFlowAssist",
                "Air flow (assist)",
                "m³/s",
                0.0,
                160.0,
                "F2"));
            menu.Items.Add("Base chemical power", null, (s, e) => ShowScopeForVariable(
                "FuelPowerBase",
                "Base chemical power",
                "kJ/s",
                0.0,
                maximumBaseChemicalPowerKw,
                "F1"));
            menu.Items.Add("Assist chemical power", null, (s, e) => ShowScopeForVariable(
                "FuelPowerAssist",
                "Assist chemical power",
                "kJ/s",
                0.0,
                maximumAssistChemicalPowerKw,
                "F1"));
            menu.Items.Add("Total released power", null, (s, e) => ShowScopeForVariable(
                "ReleasedPower",
                "Total released power",
                "kJ/s",
                0.0,
                maximumNominalReleasedPowerKw,
                "F1"));
            // The evaporation scale is bounded by the total chemical power of both fuels, not by
            // the released power.
            menu.Items.Add("Applied evaporation power", null, (s, e) => ShowScopeForVariable(
                "AppliedEvaporation",
                "Applied evaporation power",
                "kJ/s",
                0.0,
                maximumTotalChemicalPowerKw,
                "F1"));
            menu.Items.Add("Fuel mass", null, (s, e) => ShowScopeForVariable(
                "MdotFuel",
                "Fuel mass",
                "kg/s",
                0.0,
                60.0,
                "F2"));
            menu.Items.Add("Air mass", null, (s, e) => ShowScopeForVariable(
                "MdotAir",
                "Air mass",
                "kg/s",
                0.0,
                160.0,
                "F2"));
            menu.Items.Add("Lambda", null, (s, e) => ShowScopeForVariable(
                "Lambda",
                "Lambda",
                "-",
                1.0,
                2.0,
                "F2"));
            menu.Items.Add("Dry oxygen after combustion", null, (s, e) => ShowScopeForVariable(
                "O2Dry",
                "Dry oxygen after combustion",
                "%",
                0.0,
                10.0,
                "F2"));
            menu.Items.Add("Moisture", null, (s, e) => ShowScopeForVariable(
                "Moisture",
                "Moisture",
                "%",
                30.0,
                70.0,
                "F2"));
            menu.Items.Add("Water level (True)", null, (s, e) => ShowScopeForVariable(
                "LevelTrue",
                "Water level (True)",
                "mm",
                300.0,
                700.0));
            menu.Items.Add("Water level (Indic)", null, (s, e) => ShowScopeForVariable(
                "LevelIndicated",
                "Water level (Indic)",
                "mm",
                300.0,
                700.0));
            menu.Items.Add("Total water mass", null, (s, e) => ShowScopeForVariable(
                "TotalMass",
                "Total water mass",
                "kg",
                4000.0,
                6000.0));
            menu.Items.Add("Liquid water mass", null, (s, e) => ShowScopeForVariable(
                "LiquidMass",
                "Liquid water mass",
                "kg",
                4000.0,
                6000.0));
            menu.Items.Add("Water feed flow", null, (s, e) => ShowScopeForVariable(
                "WaterFeed",
                "Water feed flow",
                "kg/s",
                0.0,
                zonal.FeedwaterPumping.MaximumModeledMassFlowKgPerSecond,
                "F2"));
            menu.Items.Add("Water purge flow", null, (s, e) => ShowScopeForVariable(
                "WaterPurge",
                "Water purge flow",
                "kg/s",
                0.0,
                10.0,
                "F2"));
            // The pressure marker is given only while the pressure PID is on. The setpoint is
            // absolute, so atmospheric pressure is subtracted to match the gauge-pressure scale.
            // For example, 11.0 bar absolute − 1.013 bar gives a marker at 9.987 bar gauge.
            double? pressCmd = null;
            if (PressPidDevice.IsOn)
            {
                EngineSnapshot snapshot = GetEngineSnapshot();
                pressCmd = snapshot.ControlModes.PressureSetpointAbsoluteBar - limits.AtmospherePressureBar;
                // A setpoint at or below atmospheric pressure would fall at or below zero on the
                // gauge scale, so no marker is drawn then.
                if (pressCmd <= 0)
                    pressCmd = null;
            }
            menu.Items.Add("Steam pressure", null, (s, e) => ShowScopeForVariable(
                "Pressure",
                "Steam pressure",
                "bar",
                zonal.Instrumentation.PressureGaugeDisplayMinimumBarGauge,
                zonal.Instrumentation.PressureGaugeDisplayMaximumBarGauge,
                "F2",
                pressCmd));
            menu.Items.Add("Steam temperature (SH)", null, (s, e) => ShowScopeForVariable(
                "Temperature",
                "Steam temperature (SH)",
                "°C",
                zonal.Instrumentation.SteamTemperatureMinimumKelvin - 273.15,
                zonal.Instrumentation.SteamTemperatureMaximumKelvin - 273.15));
            menu.Items.Add("Steam flow", null, (s, e) => ShowScopeForVariable(
                "SteamFlow",
                "Steam flow",
                "t/h",
                limits.SteamFlowInstrumentMinimumKgPerSecond * 3.6,
                limits.SteamFlowInstrumentMaximumKgPerSecond * 3.6,
                "F2"));
            menu.Items.Add("Production rate", null, (s, e) => ShowScopeForVariable(
                "ProdRate",
                "Production rate",
                "kg/s",
                zonal.Instrumentation.ProductionFlowMinimumKgPerSecond,
                zonal.Instrumentation.ProductionFlowMaximumKgPerSecond,
                "F2"));
            menu.Items.Add("Outlet steam quality", null, (s, e) => ShowScopeForVariable(
                "OutletQuality",
                "Outlet steam quality",
                "-",
                zonal.Instrumentation.OutletQualityMinimumFraction,
                zonal.Instrumentation.OutletQualityMaximumFraction,
                "F2",
                1.0));
            menu.Items.Add("Combustion gas outlet temperature", null, (s, e) => ShowScopeForVariable(
                "CombustionGasOut",
                "Combustion gas outlet temperature",
                "°C",
                200.0,
                1400.0,
                "F0"));
            menu.Items.Add("Zone 1 envelope temperature", null, (s, e) => ShowScopeForVariable(
                "Zone1Envelope",
                "Zone 1 envelope temperature",
                "°C",
                0.0,
                1000.0,
                "F0"));
            menu.Items.Add("Zone 1 gas outlet temperature", null, (s, e) => ShowScopeForVariable(
                "Zone1GasOut",
                "Zone 1 gas outlet temperature",
                "°C",
                0.0,
                1200.0,
                "F0"));
            menu.Items.Add("Evaporator 2 gas inlet temperature", null, (s, e) => ShowScopeForVariable(
                "Evaporator2GasIn",
                "Evaporator 2 gas inlet temperature",
                "°C",
                0.0,
                1000.0,
                "F0"));
            menu.Items.Add("Water feed (ECO) temperature", null, (s, e) => ShowScopeForVariable(
                "WaterFeedTemp",
                "Water feed (ECO) temperature",
                "°C",
                100.0,
                300.0));
            menu.Items.Add("Air pre-heater output temperature", null, (s, e) => ShowScopeForVariable(
                "AphTAirOut",
                "Air pre-heater output temperature",
                "°C",
                0.0,
                300.0));
            menu.Items.Add("Stack temperature", null, (s, e) => ShowScopeForVariable(
                "StackTemp",
                "Stack temperature",
                "°C",
                0.0,
                400.0,
                "F0"));
            // The menu opens at the parent control's bottom-left corner in screen coordinates.
            // Without a parent, it opens at the mouse pointer.
            Point screenPos = parent != null
                ? parent.PointToScreen(new Point(0, parent.Height))
                : Cursor.Position;
            menu.Show(screenPos);
        }

        private void UpdateMarker(string key, double? value)
        {
            // A key with no scope, or with a null entry, is ignored.
            if (!_scopeForms.TryGetValue(key, out ChannelScopeForm? scopeForm) || scopeForm is null)
                return;
            // Entries for scopes that are disposed or being disposed are removed from the
            // dictionary, so later updates skip them.
            if (scopeForm.IsDisposed || scopeForm.Disposing)
            { _scopeForms.Remove(key); return; }
            // A scope whose window handle does not exist yet is left in place, and its marker is
            // not updated until a later call.
            if (!scopeForm.IsHandleCreated)
                return;
            try
            {
                scopeForm.SetMarkerValue(value);
            }
            catch (ObjectDisposedException)
            {
                // The scope can be disposed between the checks and the call. In that case it is
                // dropped from the dictionary as well.
                _scopeForms.Remove(key);
            }
            catch (InvalidOperationException)
            {}
        }

        private void ScopeBt_Click(object? sender, EventArgs e)
        {
            ShowScopesMenu(OpenScopesBt);
        }

        private void SetDynamicToolTip(Control control, string text)
        {
            // The form-level handlers are attached only on the first call. The flag stops the
            // Popup and Deactivate handlers from stacking up on repeated calls.
            if (!_dynamicToolTipEventsAttached)
            {
                ToolTip.Popup += DynamicToolTip_Popup;
                // When the form loses activation, any tooltip shown for the form itself is hidden.
                Deactivate += (_, _) => HideDynamicToolTip(this);
                _dynamicToolTipEventsAttached = true;
            }

            // Whether the control is new is checked before the text is stored. The mouse and
            // availability handlers are therefore hooked once per control, however often its text
            // changes.
            bool isNewControl = !_dynamicToolTipText.ContainsKey(control);
            _dynamicToolTipText[control] = text;
            if (isNewControl)
            {
                control.MouseEnter += DynamicToolTip_MouseEnter;
                control.MouseLeave += DynamicToolTip_MouseLeave;
                control.VisibleChanged += DynamicToolTip_AvailabilityChanged;
                control.EnabledChanged += DynamicToolTip_AvailabilityChanged;
            }

            // A new control gets its text right away. An existing control is updated right away
            // only while the pointer is over it, so changed text shows live. Otherwise the text is
            // applied on the next MouseEnter.
            if (isNewControl || IsPointerOverToolTipControl(control))
                ApplyDynamicToolTip(control);
        }

        /// <summary>
        /// A control counts as under the pointer only if it is not disposed, is visible and
        /// enabled, the form contains focus, and the cursor lies inside its client rectangle.
        /// </summary>
        private bool IsPointerOverToolTipControl(Control control)
            => !control.IsDisposed
               && control.Visible
               && control.Enabled
               && ContainsFocus
               && control.ClientRectangle.Contains(control.PointToClient(Cursor.Position));

        private void ApplyDynamicToolTip(Control control)
        {
            // SetToolTip is called only when the stored text differs, by ordinal comparison, from
            // the text the ToolTip already holds for the control.
            if (_dynamicToolTipText.TryGetValue(control, out string? text)
                && !string.Equals(ToolTip.GetToolTip(control), text, StringComparison.Ordinal))
            {
                ToolTip.SetToolTip(control, text);
            }
        }

        private void HideDynamicToolTip(Control control)
        {
            // Hiding is skipped while the form or control is disposed or being disposed, or when
            // the control has no handle.
            if (!Disposing && !IsDisposed && !control.IsDisposed && control.IsHandleCreated)
                ToolTip.Hide(control);
        }

        private void DynamicToolTip_MouseEnter(object? sender, EventArgs e)
        {
            if (sender is Control control)
                ApplyDynamicToolTip(control);
        }

        private void DynamicToolTip_MouseLeave(object? sender, EventArgs e)
        {
            if (sender is Control control)
                HideDynamicToolTip(control);
        }

        private void DynamicToolTip_AvailabilityChanged(object? sender, EventArgs e)
        {
            // A control that becomes hidden or disabled loses its visible tooltip at once.
            if (sender is Control control && (!control.Visible || !control.Enabled))
                HideDynamicToolTip(control);
        }

        private void DynamicToolTip_Popup(object? sender, PopupEventArgs e)
        {
            // Only controls registered through SetDynamicToolTip are filtered. Their popup is
            // cancelled when the form lacks focus or the pointer is not over the control. Tooltips
            // on other controls always pop up.
            if (e.AssociatedControl is not null
                && _dynamicToolTipText.ContainsKey(e.AssociatedControl)
                && (!ContainsFocus || !IsPointerOverToolTipControl(e.AssociatedControl)))
            {
                e.Cancel = true;
            }
        }

        private void ConfigureOperationalKeyboardShortcuts()
        {
            // KeyPreview lets the form's OnKeyDown see keys before the focused control does.
            KeyPreview = true;
            ToolTip.SetToolTip(SteamValveKnob, "Shortcut: Left Arrow closes and Right Arrow opens in 0.1% microsteps.");
            ToolTip.SetToolTip(FuelFlowBaseKnob, "Shortcut: Down Arrow closes and Up Arrow opens in 0.1% microsteps.");
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            Control? deepestFocusedControl = GetDeepestActiveControl();
            // While a VTF or VTI speed knob has focus, keys go to normal processing and never
            // become shortcuts.
            if (ReferenceEquals(deepestFocusedControl, VtfSpeedKnob) || ReferenceEquals(deepestFocusedControl, VtiSpeedKnob))
            {
                base.OnKeyDown(e);
                return;
            }

            // Only unmodified keys are tried. A queued key is marked handled and its KeyPress is
            // suppressed, so the focused control does not also act on it.
            if (e.Modifiers == Keys.None && TryQueueOperationalShortcut(e.KeyCode))
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                return;
            }

            base.OnKeyDown(e);
        }

        /// <summary>
        /// Arrow keys are taken for focus moves before any KeyDown is raised, so the shortcuts see
        /// them here first.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // keyData carries modifier bits. Shift+Left, for example, matches no ShortcutActuator
            // case and gives null, so only bare arrow keys are taken here.
            Control? deepestFocusedControl = GetDeepestActiveControl();
            if (ShortcutActuator(keyData) is not null
                && !ReferenceEquals(deepestFocusedControl, VtfSpeedKnob)
                && !ReferenceEquals(deepestFocusedControl, VtiSpeedKnob)
                && TryQueueOperationalShortcut(keyData))
            {
                // Returning true consumes the key, so the arrow does not also move focus.
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        private bool TryQueueOperationalShortcut(Keys keyCode)
        {
            EngineActuatorId? eligibleActuator = ShortcutActuator(keyCode);
            // The key is not taken when it is not an arrow, when there is no engine host, when
            // shutdown is cancelling, or when the focused control uses arrows itself. In each case
            // it falls through to normal handling.
            if (eligibleActuator is null
                || _simulationEngineHost is null
                || cts.IsCancellationRequested
                || FocusedControlOwnsArrowKeys(GetDeepestActiveControl()))
            {
                return false;
            }

            EngineSnapshot presentedSnapshot = GetEngineSnapshot();
            EngineLifecycleState lifecycle = presentedSnapshot.Lifecycle;
            // Shortcuts act only while the engine is Paused or Running and the UI holds authority
            // over the matching actuator.
            if ((lifecycle != EngineLifecycleState.Paused && lifecycle != EngineLifecycleState.Running)
                || !UiHasActuatorAuthority(presentedSnapshot, eligibleActuator.Value))
            {
                return false;
            }

            // Only the key is queued, not a command. The drain task needs a completed task as its
            // initial value. A new drain starts only when the previous one has finished, so at
            // most one drain runs and keys are sent in the order pressed.
            _operationalShortcutQueue.Enqueue(keyCode);
            if (_operationalShortcutDrainTask.IsCompleted)
                _operationalShortcutDrainTask = DrainOperationalShortcutQueueAsync();
            // True means the key was accepted and consumed, even if the drain later builds no
            // command for it.
            return true;
        }

        private async Task DrainOperationalShortcutQueueAsync()
        {
            // Each dequeued key is turned into a command against the snapshot read just before it
            // is sent, not the one seen when the key was pressed. ConfigureAwait(true) keeps the
            // loop on the UI context between commands.
            while (_operationalShortcutQueue.Count > 0 && !cts.IsCancellationRequested)
            {
                Keys shortcut = _operationalShortcutQueue.Dequeue();
                EngineSnapshot latest = GetEngineSnapshot();
                SetActuatorCommand? command = CreateOperationalShortcutCommand(latest, shortcut);
                if (command is not null)
                    await ExecuteUiCommandAsync(command).ConfigureAwait(true);
            }

            // When cancellation stops the loop early, keys still waiting are discarded instead of
            // being sent later.
            if (cts.IsCancellationRequested)
                _operationalShortcutQueue.Clear();
        }

        private SetActuatorCommand? CreateOperationalShortcutCommand(EngineSnapshot snapshot, Keys keyCode)
        {
            EngineActuatorId? actuator = ShortcutActuator(keyCode);
            // Lifecycle and authority are checked again, because they may have changed between
            // queuing and draining.
            if (actuator is null
                || (snapshot.Lifecycle != EngineLifecycleState.Paused
                    && snapshot.Lifecycle != EngineLifecycleState.Running)
                || !UiHasActuatorAuthority(snapshot, actuator.Value))
            {
                return null;
            }

            double currentCommand;
            double requestedCommand;
            switch (keyCode)
            {
                case Keys.Left or Keys.Right:
                    currentCommand = snapshot.Actuators.SteamValveCommand;
                    // The valve step is added to or taken from the current command and clamped to
                    // 0–1. For example, with a step of 0.001, Right at 0.9995 gives 1.0005, which
                    // is clamped to 1.0.
                    requestedCommand = Math.Clamp(
                        currentCommand + (keyCode == Keys.Right ? 1.0 : -1.0) * OperationalValveShortcutStepFraction,
                        0.0,
                        1.0);
                    break;
                case Keys.Up or Keys.Down:
                    double maximumFuelFlow = snapshot.OperatingLimits.MaximumBaseFuelFlowKgPerSecond;
                    // Without a finite, positive fuel-flow maximum, neither the step size nor the
                    // clamp range is defined, so no command is built.
                    if (!double.IsFinite(maximumFuelFlow) || maximumFuelFlow <= 0.0)
                        return null;

                    currentCommand = snapshot.Actuators.BaseFuelFlowCommandKgPerSecond;
                    // The fuel step is a fraction of the maximum flow. For example, a step of
                    // 0.001 with a maximum of 2.0 kg/s moves the command by 0.002 kg/s, kept
                    // within 0 to 2.0.
                    requestedCommand = Math.Clamp(
                        currentCommand + (keyCode == Keys.Up ? 1.0 : -1.0)
                                       * OperationalValveShortcutStepFraction * maximumFuelFlow,
                        0.0,
                        maximumFuelFlow);
                    break;
                default:
                    return null;
            }

            // When clamping leaves the value unchanged, as when the actuator is already at a
            // limit, no command is sent.
            return requestedCommand == currentCommand
                ? null
                : new SetActuatorCommand(actuator.Value, requestedCommand);
        }

        private Control? GetDeepestActiveControl()
        {
            Control? active = ActiveControl;
            // Form.ActiveControl may be a nested container, so the code descends through each
            // ContainerControl's ActiveControl to reach the control that really has focus.
            while (active is ContainerControl { ActiveControl: not null } container)
                active = container.ActiveControl;
            return active;
        }

        /// <summary>
        /// Arrow keys are left to these control types, where arrows already have a meaning. A
        /// CircularKnob counts only when its ReadOnly is true.
        /// </summary>
        private static bool FocusedControlOwnsArrowKeys(Control? control)
            => control is CircularKnob { ReadOnly: true }
               or TextBoxBase
               or UpDownBase
               or ComboBox
               or DataGridView
               or ListBox
               or TreeView
               or TrackBar
               or ScrollBar
               or PropertyGrid
               or DateTimePicker
               or MonthCalendar
               or TabControl;

        /// <summary>
        /// Used both to decide whether a key is a shortcut and to pick its actuator: Left and Right
        /// drive the steam valve, Up and Down the base fuel flow.
        /// </summary>
        private static EngineActuatorId? ShortcutActuator(Keys keyCode)
            => keyCode switch
            {
                Keys.Left or Keys.Right => EngineActuatorId.SteamValveOpening,
                Keys.Up or Keys.Down => EngineActuatorId.FuelFlowBase,
                _ => null,
            };

        private Task<EngineCommandResult?> ExecuteUiCommandAsync(EngineCommand command)
            => ExecuteUiCommandWithPreconditionAsync(command, null);

        private async Task<EngineCommandResult?> ExecuteUiCommandWithPreconditionAsync(
            EngineCommand command,
            long? expectedActuatorRevision)
        {
            try
            {
                // The command is sent with the form's cancellation token and, when given, the
                // actuator revision the engine must still have for the command to apply.
                EngineCommandResult result = await SendUiCommandAsync(
                    command,
                    cts.Token,
                    expectedActuatorRevision: expectedActuatorRevision).ConfigureAwait(true);
                // After the await, the form may have closed or started cancelling. The result is
                // then returned without touching any controls.
                if (IsDisposed || cts.IsCancellationRequested)
                    return result;
                // Controls are resynchronized from the engine after every command, whether it
                // succeeded or not, so they show the state the engine actually holds.
                SynchronizeUiControlsFromEngineSnapshot(GetEngineSnapshot());
                // Rejected results are not written to the status strip; other failures are. If the
                // engine is Faulted with a fault record, the fault text is shown. Otherwise the
                // errors are joined by newlines, or the result message is used when there are no
                // errors.
                if (!result.Succeeded && result.Status != EngineCommandStatus.Rejected)
                {
                    EngineSnapshot currentSnapshot = GetEngineSnapshot();
                    string detail = currentSnapshot.Lifecycle == EngineLifecycleState.Faulted
                                    && currentSnapshot.Fault is not null
                        ? FormatEngineFault(currentSnapshot.Fault)
                        : result.Errors.IsEmpty ? result.Message : string.Join(Environment.NewLine, result.Errors);
                    SetStatusStrip(detail, persistent: true);
                }
                return result;
            }
            catch (OperationCanceledException) when (cts.IsCancellationRequested)
            {
                return CancelledUiResult(command);
            }
            catch (Exception exception)
            {
                // Other exceptions are reported on the status strip and turned into a faulted
                // result, so callers get a result instead of an exception.
                SetStatusStrip("Engine command failed: " + exception.Message, persistent: true);
                return FaultedUiResult(command, exception);
            }
        }
    }
}
