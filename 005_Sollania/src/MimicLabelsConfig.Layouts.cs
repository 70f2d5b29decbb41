/*
 * Builds the fixed label layouts for the mimic once, in a static constructor that C# runs before
 * any static member of MimicLabelsConfig is first used. It fills Labels_BoilerAcuo1 to
 * Labels_BoilerAcuo5 with arrays of LabelSpec entries and gives Labels_BoilerHumo1 an empty array.
 * Each entry pairs an Id string with a pixel Location and colours built by Color.FromArgb(alpha,
 * red, green, blue). It also sets alignment, padding, a FixedWidth, and starting Blink and Visible
 * flags. The five Acuo layouts share one 59-entry base and differ by dropping or moving two groups
 * of Ids. If any initializer threw, the runtime would raise TypeInitializationException on every
 * later use of the class.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Sollania;

/// <summary>
/// Contenedor de operaciones del mimico
/// </summary>
public static partial class MimicLabelsConfig
{
    /// <summary>
    /// Inicializador estático para garantizar que las labels se inicialicen cuando la clase se cargue
    /// </summary>
    static MimicLabelsConfig()
    {
        // Configurar las etiquetas
        Labels_BoilerAcuo1 = new LabelCollection()
        {
            Labels = new LabelSpec[]
            {
                // DOME_PRESSURE
                new LabelSpec
                {
                    // Every entry sets all ten properties, so no entry depends on LabelSpec
                    // defaults, and Padding is (8, 4, 8, 4) in every entry of every layout.
                    // Entries that stack in one column share x and step y by 30. For example,
                    // STEAM_FLOW, DOME_PRESSURE, STEAM_SH_TEMP and STEAM_QUALITY sit at x 330 and
                    // y 10, 40, 70 and 100. FUEL_FLOW1, FUEL_FLOW2, LAMBDA and FUEL_MOISTURE sit
                    // at x 190 and y 200 to 290. The background alpha of 100 out of 255 is about
                    // 39 percent opacity, while the text alpha of 255 is fully opaque. Array order
                    // does not follow screen position.
                    Id = "DOME_PRESSURE",
                    Location = new System.Drawing.Point(330, 40),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(100, 120, 216, 239),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 130,
                    Visible = true
                },
                // STEAM_SH_TEMP
                new LabelSpec
                {
                    Id = "STEAM_SH_TEMP",
                    Location = new System.Drawing.Point(330, 70),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(100, 120, 216, 239),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 130,
                    Visible = true
                },
                // COMB_SOURCE_TEMP
                new LabelSpec
                {
                    Id = "COMB_SOURCE_TEMP",
                    Location = new System.Drawing.Point(402, 400),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // ZONE1_GO_TEMP
                new LabelSpec
                {
                    Id = "ZONE1_GO_TEMP",
                    Location = new System.Drawing.Point(402, 210),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // STEAM_SAT_TEMP
                new LabelSpec
                {
                    Id = "STEAM_SAT_TEMP",
                    Location = new System.Drawing.Point(650, 110),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(100, 255, 255, 0),
                    Blink = false,
                    Alignment = TextAlignment.Left,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 0,
                    Visible = true
                },
                // STEAM_FLOW
                new LabelSpec
                {
                    Id = "STEAM_FLOW",
                    Location = new System.Drawing.Point(330, 10),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(100, 120, 216, 239),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 130,
                    Visible = true
                },
                // FUEL_FLOW1
                new LabelSpec
                {
                    Id = "FUEL_FLOW1",
                    Location = new System.Drawing.Point(190, 200),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(100, 120, 216, 239),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 130,
                    Visible = true
                },
                // FUEL_FLOW2
                new LabelSpec
                {
                    Id = "FUEL_FLOW2",
                    Location = new System.Drawing.Point(190, 230),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(100, 120, 216, 239),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 130,
                    Visible = true
                },
                // SECVALVE_FLOW1
                new LabelSpec
                {
                    Id = "SECVALVE_FLOW1",
                    Location = new System.Drawing.Point(710, 30),
                    ForeColor = System.Drawing.Color.FromArgb(255, 255, 255, 255),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(255, 255, 0 , 0),
                    Blink = true,
                    Alignment = TextAlignment.Left,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 0,
                    Visible = false
                },
                // FEEDWATER_FLOW
                new LabelSpec
                {
                    Id = "FEEDWATER_FLOW",
                    Location = new System.Drawing.Point(930, 30),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = true,
                    BackColor = System.Drawing.Color.FromArgb(150, 0, 0, 0),
                    Blink = false,
                    Alignment = TextAlignment.Left,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 0,
                    Visible = true
                },
                // STACK_TEMP
                new LabelSpec
                {
                    Id = "STACK_TEMP",
                    Location = new System.Drawing.Point(1093, 250),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // ECO_WITEMP
                new LabelSpec
                {
                    Id = "ECO_WITEMP",
                    Location = new System.Drawing.Point(885, 250),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = true,
                    BackColor = System.Drawing.Color.FromArgb(150, 0, 0, 0),
                    Blink = false,
                    Alignment = TextAlignment.Left,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 0,
                    Visible = true
                },
                // AIR_TEMP
                new LabelSpec
                {
                    Id = "AIR_TEMP",
                    Location = new System.Drawing.Point(403, 705),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // PURGE_FLOW
                new LabelSpec
                {
                    Id = "PURGE_FLOW",
                    Location = new System.Drawing.Point(650, 714),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Left,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 0,
                    Visible = true
                },
                // LAMBDA
                new LabelSpec
                {
                    Id = "LAMBDA",
                    Location = new System.Drawing.Point(190, 260),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(100, 120, 216, 239),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 130,
                    Visible = true
                },
                // FUEL_MOISTURE
                new LabelSpec
                {
                    Id = "FUEL_MOISTURE",
                    Location = new System.Drawing.Point(190, 290),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(100, 120, 216, 239),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 130,
                    Visible = true
                },
                // ECO_GOTEMP
                new LabelSpec
                {
                    Id = "ECO_GOTEMP",
                    Location = new System.Drawing.Point(885, 220),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = true,
                    BackColor = System.Drawing.Color.FromArgb(150, 0, 0, 0),
                    Blink = false,
                    Alignment = TextAlignment.Left,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 0,
                    Visible = true
                },
                // ZONE1_WW_TEMP
                new LabelSpec
                {
                    Id = "ZONE1_WW_TEMP",
                    Location = new System.Drawing.Point(402, 310),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // APH_GITEMP
                new LabelSpec
                {
                    Id = "APH_GITEMP",
                    Location = new System.Drawing.Point(900, 320),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = true,
                    BackColor = System.Drawing.Color.FromArgb(150, 0, 0, 0),
                    Blink = false,
                    Alignment = TextAlignment.Left,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 0,
                    Visible = true
                },
                // APH_GOTEMP
                new LabelSpec
                {
                    Id = "APH_GOTEMP",
                    Location = new System.Drawing.Point(900, 350),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = true,
                    BackColor = System.Drawing.Color.FromArgb(150, 0, 0, 0),
                    Blink = false,
                    Alignment = TextAlignment.Left,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 0,
                    Visible = true
                },
                // APH_AITEMP
                new LabelSpec
                {
                    Id = "APH_AITEMP",
                    Location = new System.Drawing.Point(900, 380),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = true,
                    BackColor = System.Drawing.Color.FromArgb(150, 0, 0, 0),
                    Blink = false,
                    Alignment = TextAlignment.Left,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 0,
                    Visible = true
                },
                // APH_AOTEMP
                new LabelSpec
                {
                    Id = "APH_AOTEMP",
                    Location = new System.Drawing.Point(900, 410),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(100, 255, 128, 64),
                    Blink = false,
                    Alignment = TextAlignment.Left,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 0,
                    Visible = true
                },
                // ECO_WOTEMP
                new LabelSpec
                {
                    Id = "ECO_WOTEMP",
                    Location = new System.Drawing.Point(885, 280),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(70, 0, 128, 64),
                    Blink = false,
                    Alignment = TextAlignment.Left,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 0,
                    Visible = true
                },
                // WATER_TDS
                new LabelSpec
                {
                    Id = "WATER_TDS",
                    Location = new System.Drawing.Point(650, 505),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Left,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 0,
                    Visible = true
                },
                // STEAM_QUALITY
                new LabelSpec
                {
                    Id = "STEAM_QUALITY",
                    Location = new System.Drawing.Point(330, 100),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(100, 120, 216, 239),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 130,
                    Visible = true
                },
                // ECO_GITEMP
                new LabelSpec
                {
                    Id = "ECO_GITEMP",
                    Location = new System.Drawing.Point(885, 190),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = true,
                    BackColor = System.Drawing.Color.FromArgb(255, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Left,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 0,
                    Visible = true
                },
                // SH_GO_TEMP
                new LabelSpec
                {
                    Id = "SH_GO_TEMP",
                    Location = new System.Drawing.Point(645, 210),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // ZONE2_GO_TEMP
                new LabelSpec
                {
                    Id = "ZONE2_GO_TEMP",
                    Location = new System.Drawing.Point(645, 420),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // ZONE1_ENV_TEMP
                new LabelSpec
                {
                    Id = "ZONE1_ENV_TEMP",
                    Location = new System.Drawing.Point(470, 355),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // SECVALVE_FLOW2
                new LabelSpec
                {
                    Id = "SECVALVE_FLOW2",
                    Location = new System.Drawing.Point(470, 135),
                    ForeColor = System.Drawing.Color.FromArgb(255, 255, 255, 255),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(255, 255, 0 , 0),
                    Blink = true,
                    Alignment = TextAlignment.Right,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 0,
                    Visible = false
                },
                // ADIABAT_TEMP
                new LabelSpec
                {
                    Id = "ADIABAT_TEMP",
                    Location = new System.Drawing.Point(402, 510),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // ZONE2_ENV_TEMP
                new LabelSpec
                {
                    Id = "ZONE2_ENV_TEMP",
                    Location = new System.Drawing.Point(607, 355),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // ZONE2_EVMETAL_TEMP
                new LabelSpec
                {
                    Id = "ZONE2_EVMETAL_TEMP",
                    Location = new System.Drawing.Point(645, 295),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // VTF_IN_P
                new LabelSpec
                {
                    Id = "VTF_IN_P",
                    Location = new System.Drawing.Point(1180, 680),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // VTF_IN_M
                new LabelSpec
                {
                    Id = "VTF_IN_M",
                    Location = new System.Drawing.Point(1180, 710),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // VTF_IN_Q
                new LabelSpec
                {
                    Id = "VTF_IN_Q",
                    Location = new System.Drawing.Point(1180, 740),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // VTF_OUT_P
                new LabelSpec
                {
                    Id = "VTF_OUT_P",
                    Location = new System.Drawing.Point(1290, 500),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // VTF_OUT_M
                new LabelSpec
                {
                    Id = "VTF_OUT_M",
                    Location = new System.Drawing.Point(1290, 530),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // VTF_OUT_Q
                new LabelSpec
                {
                    Id = "VTF_OUT_Q",
                    Location = new System.Drawing.Point(1290, 560),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // VTF_SPD
                new LabelSpec
                {
                    Id = "VTF_SPD",
                    Location = new System.Drawing.Point(1290, 650),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // APH_AIR_IN_P
                new LabelSpec
                {
                    Id = "APH_AIR_IN_P",
                    Location = new System.Drawing.Point(820, 495),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // APH_AIR_OUT_P
                new LabelSpec
                {
                    Id = "APH_AIR_OUT_P",
                    Location = new System.Drawing.Point(820, 220),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // AIR_COLLECTOR_P
                new LabelSpec
                {
                    Id = "AIR_COLLECTOR_P",
                    Location = new System.Drawing.Point(655, 760),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // BAG_PLENUM_P
                new LabelSpec
                {
                    Id = "BAG_PLENUM_P",
                    Location = new System.Drawing.Point(403, 735),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // GAS_AIRBOX_P
                new LabelSpec
                {
                    Id = "GAS_AIRBOX_P",
                    Location = new System.Drawing.Point(230, 500),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // BAG_PLENUM_Q
                new LabelSpec
                {
                    Id = "BAG_PLENUM_Q",
                    Location = new System.Drawing.Point(403, 765),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // GAS_AIRBOX_Q
                new LabelSpec
                {
                    Id = "GAS_AIRBOX_Q",
                    Location = new System.Drawing.Point(230, 530),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // FURNACE_P
                new LabelSpec
                {
                    Id = "FURNACE_P",
                    Location = new System.Drawing.Point(402, 250),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // EVAP2_IN_P
                new LabelSpec
                {
                    Id = "EVAP2_IN_P",
                    Location = new System.Drawing.Point(645, 175),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // ZONE2_OUT_P
                new LabelSpec
                {
                    Id = "ZONE2_OUT_P",
                    Location = new System.Drawing.Point(645, 455),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // VTI_SUC_DUCT_P
                new LabelSpec
                {
                    Id = "VTI_SUC_DUCT_P",
                    Location = new System.Drawing.Point(820, 545),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // VTI_IN_P
                new LabelSpec
                {
                    Id = "VTI_IN_P",
                    Location = new System.Drawing.Point(940, 680),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // VTI_IN_M
                new LabelSpec
                {
                    Id = "VTI_IN_M",
                    Location = new System.Drawing.Point(940, 710),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // VTI_IN_Q
                new LabelSpec
                {
                    Id = "VTI_IN_Q",
                    Location = new System.Drawing.Point(940, 740),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // VTI_OUT_P
                new LabelSpec
                {
                    Id = "VTI_OUT_P",
                    Location = new System.Drawing.Point(1093, 500),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // VTI_OUT_M
                new LabelSpec
                {
                    Id = "VTI_OUT_M",
                    Location = new System.Drawing.Point(1093, 530),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // VTI_OUT_Q
                new LabelSpec
                {
                    Id = "VTI_OUT_Q",
                    Location = new System.Drawing.Point(1093, 560),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // STACK_BASE_P
                new LabelSpec
                {
                    Id = "STACK_BASE_P",
                    Location = new System.Drawing.Point(1093, 440),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // VTI_SPD
                new LabelSpec
                {
                    Id = "VTI_SPD",
                    Location = new System.Drawing.Point(1070, 650),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
            }
        };
        // The second layout keeps the same 59 Ids in the same order as Labels_BoilerAcuo1, and
        // only twelve entries differ. The APH temperature entries move into the x 885 column at y
        // 190, 220, 250 and 280, the rows layout 1 gives to the ECO temperatures. ECO_GITEMP,
        // ECO_GOTEMP, ECO_WITEMP and ECO_WOTEMP move to x 900 at y 400, 430, 460 and 490. There
        // they become non-transparent with FixedWidth 130. ECO_WOTEMP keeps its alpha-70
        // background, and the other three take the alpha-110 white used by most pressure entries.
        Labels_BoilerAcuo2 = new LabelCollection()
        {
            Labels = new LabelSpec[]
            {
                // DOME_PRESSURE
                new LabelSpec
                {
                    // Entries here that are not among the twelve changed ones are literal copies
                    // of layout 1. A shared change, such as moving DOME_PRESSURE, has to be
                    // repeated in each of the five Acuo arrays, or the layouts drift apart. The
                    // remaining changes shift a few entries. APH_AIR_IN_P rises by 40 from y 495
                    // to 455, and APH_AIR_OUT_P rises from y 220 to 180. STACK_BASE_P moves from y
                    // 440 to 400. VTI_SUC_DUCT_P moves from (820, 545) to (870, 595) and narrows
                    // its FixedWidth from 120 to 100.
                    Id = "DOME_PRESSURE",
                    Location = new System.Drawing.Point(330, 40),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(100, 120, 216, 239),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 130,
                    Visible = true
                },
                // STEAM_SH_TEMP
                new LabelSpec
                {
                    Id = "STEAM_SH_TEMP",
                    Location = new System.Drawing.Point(330, 70),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(100, 120, 216, 239),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 130,
                    Visible = true
                },
                // COMB_SOURCE_TEMP
                new LabelSpec
                {
                    Id = "COMB_SOURCE_TEMP",
                    Location = new System.Drawing.Point(402, 400),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // ZONE1_GO_TEMP
                new LabelSpec
                {
                    Id = "ZONE1_GO_TEMP",
                    Location = new System.Drawing.Point(402, 210),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // STEAM_SAT_TEMP
                new LabelSpec
                {
                    Id = "STEAM_SAT_TEMP",
                    Location = new System.Drawing.Point(650, 110),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(100, 255, 255, 0),
                    Blink = false,
                    Alignment = TextAlignment.Left,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 0,
                    Visible = true
                },
                // STEAM_FLOW
                new LabelSpec
                {
                    Id = "STEAM_FLOW",
                    Location = new System.Drawing.Point(330, 10),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(100, 120, 216, 239),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 130,
                    Visible = true
                },
                // FUEL_FLOW1
                new LabelSpec
                {
                    Id = "FUEL_FLOW1",
                    Location = new System.Drawing.Point(190, 200),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(100, 120, 216, 239),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 130,
                    Visible = true
                },
                // FUEL_FLOW2
                new LabelSpec
                {
                    Id = "FUEL_FLOW2",
                    Location = new System.Drawing.Point(190, 230),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(100, 120, 216, 239),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 130,
                    Visible = true
                },
                // SECVALVE_FLOW1
                new LabelSpec
                {
                    Id = "SECVALVE_FLOW1",
                    Location = new System.Drawing.Point(710, 30),
                    ForeColor = System.Drawing.Color.FromArgb(255, 255, 255, 255),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(255, 255, 0 , 0),
                    Blink = true,
                    Alignment = TextAlignment.Left,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 0,
                    Visible = false
                },
                // FEEDWATER_FLOW
                new LabelSpec
                {
                    Id = "FEEDWATER_FLOW",
                    Location = new System.Drawing.Point(930, 30),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = true,
                    BackColor = System.Drawing.Color.FromArgb(150, 0, 0, 0),
                    Blink = false,
                    Alignment = TextAlignment.Left,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 0,
                    Visible = true
                },
                // STACK_TEMP
                new LabelSpec
                {
                    Id = "STACK_TEMP",
                    Location = new System.Drawing.Point(1093, 250),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // ECO_WITEMP
                new LabelSpec
                {
                    Id = "ECO_WITEMP",
                    Location = new System.Drawing.Point(900, 460),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Left,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 130,
                    Visible = true
                },
                // AIR_TEMP
                new LabelSpec
                {
                    Id = "AIR_TEMP",
                    Location = new System.Drawing.Point(403, 705),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // PURGE_FLOW
                new LabelSpec
                {
                    Id = "PURGE_FLOW",
                    Location = new System.Drawing.Point(650, 714),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Left,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 0,
                    Visible = true
                },
                // LAMBDA
                new LabelSpec
                {
                    Id = "LAMBDA",
                    Location = new System.Drawing.Point(190, 260),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(100, 120, 216, 239),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 130,
                    Visible = true
                },
                // FUEL_MOISTURE
                new LabelSpec
                {
                    Id = "FUEL_MOISTURE",
                    Location = new System.Drawing.Point(190, 290),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(100, 120, 216, 239),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 130,
                    Visible = true
                },
                // ECO_GOTEMP
                new LabelSpec
                {
                    Id = "ECO_GOTEMP",
                    Location = new System.Drawing.Point(900, 430),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Left,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 130,
                    Visible = true
                },
                // ZONE1_WW_TEMP
                new LabelSpec
                {
                    Id = "ZONE1_WW_TEMP",
                    Location = new System.Drawing.Point(402, 310),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // APH_GITEMP
                new LabelSpec
                {
                    Id = "APH_GITEMP",
                    Location = new System.Drawing.Point(885, 190),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = true,
                    BackColor = System.Drawing.Color.FromArgb(150, 0, 0, 0),
                    Blink = false,
                    Alignment = TextAlignment.Left,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 0,
                    Visible = true
                },
                // APH_GOTEMP
                new LabelSpec
                {
                    Id = "APH_GOTEMP",
                    Location = new System.Drawing.Point(885, 220),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = true,
                    BackColor = System.Drawing.Color.FromArgb(150, 0, 0, 0),
                    Blink = false,
                    Alignment = TextAlignment.Left,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 0,
                    Visible = true
                },
                // APH_AITEMP
                new LabelSpec
                {
                    Id = "APH_AITEMP",
                    Location = new System.Drawing.Point(885, 250),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = true,
                    BackColor = System.Drawing.Color.FromArgb(150, 0, 0, 0),
                    Blink = false,
                    Alignment = TextAlignment.Left,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 0,
                    Visible = true
                },
                // APH_AOTEMP
                new LabelSpec
                {
                    Id = "APH_AOTEMP",
                    Location = new System.Drawing.Point(885, 280),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(100, 255, 128, 64),
                    Blink = false,
                    Alignment = TextAlignment.Left,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 0,
                    Visible = true
                },
                // ECO_WOTEMP
                new LabelSpec
                {
                    Id = "ECO_WOTEMP",
                    Location = new System.Drawing.Point(900, 490),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(70, 0, 128, 64),
                    Blink = false,
                    Alignment = TextAlignment.Left,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 130,
                    Visible = true
                },
                // WATER_TDS
                new LabelSpec
                {
                    Id = "WATER_TDS",
                    Location = new System.Drawing.Point(650, 505),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Left,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 0,
                    Visible = true
                },
                // STEAM_QUALITY
                new LabelSpec
                {
                    Id = "STEAM_QUALITY",
                    Location = new System.Drawing.Point(330, 100),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(100, 120, 216, 239),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 130,
                    Visible = true
                },
                // ECO_GITEMP
                new LabelSpec
                {
                    Id = "ECO_GITEMP",
                    Location = new System.Drawing.Point(900, 400),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Left,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 130,
                    Visible = true
                },
                // SH_GO_TEMP
                new LabelSpec
                {
                    Id = "SH_GO_TEMP",
                    Location = new System.Drawing.Point(645, 210),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // ZONE2_GO_TEMP
                new LabelSpec
                {
                    Id = "ZONE2_GO_TEMP",
                    Location = new System.Drawing.Point(645, 420),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // ZONE1_ENV_TEMP
                new LabelSpec
                {
                    Id = "ZONE1_ENV_TEMP",
                    Location = new System.Drawing.Point(470, 355),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // SECVALVE_FLOW2
                new LabelSpec
                {
                    Id = "SECVALVE_FLOW2",
                    Location = new System.Drawing.Point(470, 135),
                    ForeColor = System.Drawing.Color.FromArgb(255, 255, 255, 255),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(255, 255, 0 , 0),
                    Blink = true,
                    Alignment = TextAlignment.Right,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 0,
                    Visible = false
                },
                // ADIABAT_TEMP
                new LabelSpec
                {
                    Id = "ADIABAT_TEMP",
                    Location = new System.Drawing.Point(402, 510),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // ZONE2_ENV_TEMP
                new LabelSpec
                {
                    Id = "ZONE2_ENV_TEMP",
                    Location = new System.Drawing.Point(607, 355),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // ZONE2_EVMETAL_TEMP
                new LabelSpec
                {
                    Id = "ZONE2_EVMETAL_TEMP",
                    Location = new System.Drawing.Point(645, 295),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // VTF_IN_P
                new LabelSpec
                {
                    Id = "VTF_IN_P",
                    Location = new System.Drawing.Point(1180, 680),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // VTF_IN_M
                new LabelSpec
                {
                    Id = "VTF_IN_M",
                    Location = new System.Drawing.Point(1180, 710),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // VTF_IN_Q
                new LabelSpec
                {
                    Id = "VTF_IN_Q",
                    Location = new System.Drawing.Point(1180, 740),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // VTF_OUT_P
                new LabelSpec
                {
                    Id = "VTF_OUT_P",
                    Location = new System.Drawing.Point(1290, 500),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // VTF_OUT_M
                new LabelSpec
                {
                    Id = "VTF_OUT_M",
                    Location = new System.Drawing.Point(1290, 530),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // VTF_OUT_Q
                new LabelSpec
                {
                    Id = "VTF_OUT_Q",
                    Location = new System.Drawing.Point(1290, 560),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // VTF_SPD
                new LabelSpec
                {
                    Id = "VTF_SPD",
                    Location = new System.Drawing.Point(1290, 650),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // APH_AIR_IN_P
                new LabelSpec
                {
                    Id = "APH_AIR_IN_P",
                    Location = new System.Drawing.Point(820, 455),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // APH_AIR_OUT_P
                new LabelSpec
                {
                    Id = "APH_AIR_OUT_P",
                    Location = new System.Drawing.Point(820, 180),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // AIR_COLLECTOR_P
                new LabelSpec
                {
                    Id = "AIR_COLLECTOR_P",
                    Location = new System.Drawing.Point(655, 760),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // BAG_PLENUM_P
                new LabelSpec
                {
                    Id = "BAG_PLENUM_P",
                    Location = new System.Drawing.Point(403, 735),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // GAS_AIRBOX_P
                new LabelSpec
                {
                    Id = "GAS_AIRBOX_P",
                    Location = new System.Drawing.Point(230, 500),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // BAG_PLENUM_Q
                new LabelSpec
                {
                    Id = "BAG_PLENUM_Q",
                    Location = new System.Drawing.Point(403, 765),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // GAS_AIRBOX_Q
                new LabelSpec
                {
                    Id = "GAS_AIRBOX_Q",
                    Location = new System.Drawing.Point(230, 530),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // FURNACE_P
                new LabelSpec
                {
                    Id = "FURNACE_P",
                    Location = new System.Drawing.Point(402, 250),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // EVAP2_IN_P
                new LabelSpec
                {
                    Id = "EVAP2_IN_P",
                    Location = new System.Drawing.Point(645, 175),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // ZONE2_OUT_P
                new LabelSpec
                {
                    Id = "ZONE2_OUT_P",
                    Location = new System.Drawing.Point(645, 455),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // VTI_SUC_DUCT_P
                new LabelSpec
                {
                    Id = "VTI_SUC_DUCT_P",
                    Location = new System.Drawing.Point(870, 595),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 100,
                    Visible = true
                },
                // VTI_IN_P
                new LabelSpec
                {
                    Id = "VTI_IN_P",
                    Location = new System.Drawing.Point(940, 680),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // VTI_IN_M
                new LabelSpec
                {
                    Id = "VTI_IN_M",
                    Location = new System.Drawing.Point(940, 710),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // VTI_IN_Q
                new LabelSpec
                {
                    Id = "VTI_IN_Q",
                    Location = new System.Drawing.Point(940, 740),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // VTI_OUT_P
                new LabelSpec
                {
                    Id = "VTI_OUT_P",
                    Location = new System.Drawing.Point(1093, 500),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // VTI_OUT_M
                new LabelSpec
                {
                    Id = "VTI_OUT_M",
                    Location = new System.Drawing.Point(1093, 530),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // VTI_OUT_Q
                new LabelSpec
                {
                    Id = "VTI_OUT_Q",
                    Location = new System.Drawing.Point(1093, 560),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // STACK_BASE_P
                new LabelSpec
                {
                    Id = "STACK_BASE_P",
                    Location = new System.Drawing.Point(1093, 400),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // VTI_SPD
                new LabelSpec
                {
                    Id = "VTI_SPD",
                    Location = new System.Drawing.Point(1070, 650),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
            }
        };
        // The third layout is layout 1 with the six APH entries removed: APH_GITEMP, APH_GOTEMP,
        // APH_AITEMP, APH_AOTEMP, APH_AIR_IN_P and APH_AIR_OUT_P. That leaves 59 minus 6, or 53
        // entries. Every remaining entry keeps its layout 1 values. This includes the ECO
        // temperature group at x 885, y 190 to 280, with BackTransparent true on ECO_GITEMP,
        // ECO_GOTEMP and ECO_WITEMP. STACK_BASE_P stays at y 440, and VTI_SUC_DUCT_P stays at
        // (820, 545) with width 120.
        Labels_BoilerAcuo3 = new LabelCollection()
        {
            Labels = new LabelSpec[]
            {
                // DOME_PRESSURE
                new LabelSpec
                {
                    // The APH Ids are left out of this array entirely rather than kept with
                    // Visible false. SECVALVE_FLOW1 and SECVALVE_FLOW2 are the opposite case:
                    // every layout includes them with Visible false. Where BackTransparent is
                    // true, a BackColor is still supplied. It is alpha 150 black for
                    // FEEDWATER_FLOW and the transparent ECO and APH temperatures, and opaque
                    // white for ECO_GITEMP. So if BackTransparent is ever switched to false, these
                    // entries already carry a colour to fall back on.
                    Id = "DOME_PRESSURE",
                    Location = new System.Drawing.Point(330, 40),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(100, 120, 216, 239),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 130,
                    Visible = true
                },
                // STEAM_SH_TEMP
                new LabelSpec
                {
                    Id = "STEAM_SH_TEMP",
                    Location = new System.Drawing.Point(330, 70),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(100, 120, 216, 239),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 130,
                    Visible = true
                },
                // COMB_SOURCE_TEMP
                new LabelSpec
                {
                    Id = "COMB_SOURCE_TEMP",
                    Location = new System.Drawing.Point(402, 400),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // ZONE1_GO_TEMP
                new LabelSpec
                {
                    Id = "ZONE1_GO_TEMP",
                    Location = new System.Drawing.Point(402, 210),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // STEAM_SAT_TEMP
                new LabelSpec
                {
                    Id = "STEAM_SAT_TEMP",
                    Location = new System.Drawing.Point(650, 110),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(100, 255, 255, 0),
                    Blink = false,
                    Alignment = TextAlignment.Left,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 0,
                    Visible = true
                },
                // STEAM_FLOW
                new LabelSpec
                {
                    Id = "STEAM_FLOW",
                    Location = new System.Drawing.Point(330, 10),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(100, 120, 216, 239),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 130,
                    Visible = true
                },
                // FUEL_FLOW1
                new LabelSpec
                {
                    Id = "FUEL_FLOW1",
                    Location = new System.Drawing.Point(190, 200),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(100, 120, 216, 239),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 130,
                    Visible = true
                },
                // FUEL_FLOW2
                new LabelSpec
                {
                    Id = "FUEL_FLOW2",
                    Location = new System.Drawing.Point(190, 230),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(100, 120, 216, 239),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 130,
                    Visible = true
                },
                // SECVALVE_FLOW1
                new LabelSpec
                {
                    Id = "SECVALVE_FLOW1",
                    Location = new System.Drawing.Point(710, 30),
                    ForeColor = System.Drawing.Color.FromArgb(255, 255, 255, 255),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(255, 255, 0 , 0),
                    Blink = true,
                    Alignment = TextAlignment.Left,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 0,
                    Visible = false
                },
                // FEEDWATER_FLOW
                new LabelSpec
                {
                    Id = "FEEDWATER_FLOW",
                    Location = new System.Drawing.Point(930, 30),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = true,
                    BackColor = System.Drawing.Color.FromArgb(150, 0, 0, 0),
                    Blink = false,
                    Alignment = TextAlignment.Left,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 0,
                    Visible = true
                },
                // STACK_TEMP
                new LabelSpec
                {
                    Id = "STACK_TEMP",
                    Location = new System.Drawing.Point(1093, 250),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // ECO_WITEMP
                new LabelSpec
                {
                    Id = "ECO_WITEMP",
                    Location = new System.Drawing.Point(885, 250),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = true,
                    BackColor = System.Drawing.Color.FromArgb(150, 0, 0, 0),
                    Blink = false,
                    Alignment = TextAlignment.Left,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 0,
                    Visible = true
                },
                // AIR_TEMP
                new LabelSpec
                {
                    Id = "AIR_TEMP",
                    Location = new System.Drawing.Point(403, 705),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // PURGE_FLOW
                new LabelSpec
                {
                    Id = "PURGE_FLOW",
                    Location = new System.Drawing.Point(650, 714),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Left,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 0,
                    Visible = true
                },
                // LAMBDA
                new LabelSpec
                {
                    Id = "LAMBDA",
                    Location = new System.Drawing.Point(190, 260),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(100, 120, 216, 239),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 130,
                    Visible = true
                },
                // FUEL_MOISTURE
                new LabelSpec
                {
                    Id = "FUEL_MOISTURE",
                    Location = new System.Drawing.Point(190, 290),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(100, 120, 216, 239),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 130,
                    Visible = true
                },
                // ECO_GOTEMP
                new LabelSpec
                {
                    Id = "ECO_GOTEMP",
                    Location = new System.Drawing.Point(885, 220),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = true,
                    BackColor = System.Drawing.Color.FromArgb(150, 0, 0, 0),
                    Blink = false,
                    Alignment = TextAlignment.Left,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 0,
                    Visible = true
                },
                // ZONE1_WW_TEMP
                new LabelSpec
                {
                    Id = "ZONE1_WW_TEMP",
                    Location = new System.Drawing.Point(402, 310),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // ECO_WOTEMP
                new LabelSpec
                {
                    Id = "ECO_WOTEMP",
                    Location = new System.Drawing.Point(885, 280),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(70, 0, 128, 64),
                    Blink = false,
                    Alignment = TextAlignment.Left,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 0,
                    Visible = true
                },
                // WATER_TDS
                new LabelSpec
                {
                    Id = "WATER_TDS",
                    Location = new System.Drawing.Point(650, 505),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Left,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 0,
                    Visible = true
                },
                // STEAM_QUALITY
                new LabelSpec
                {
                    Id = "STEAM_QUALITY",
                    Location = new System.Drawing.Point(330, 100),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(100, 120, 216, 239),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 130,
                    Visible = true
                },
                // ECO_GITEMP
                new LabelSpec
                {
                    Id = "ECO_GITEMP",
                    Location = new System.Drawing.Point(885, 190),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = true,
                    BackColor = System.Drawing.Color.FromArgb(255, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Left,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 0,
                    Visible = true
                },
                // SH_GO_TEMP
                new LabelSpec
                {
                    Id = "SH_GO_TEMP",
                    Location = new System.Drawing.Point(645, 210),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // ZONE2_GO_TEMP
                new LabelSpec
                {
                    Id = "ZONE2_GO_TEMP",
                    Location = new System.Drawing.Point(645, 420),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // ZONE1_ENV_TEMP
                new LabelSpec
                {
                    Id = "ZONE1_ENV_TEMP",
                    Location = new System.Drawing.Point(470, 355),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // SECVALVE_FLOW2
                new LabelSpec
                {
                    Id = "SECVALVE_FLOW2",
                    Location = new System.Drawing.Point(470, 135),
                    ForeColor = System.Drawing.Color.FromArgb(255, 255, 255, 255),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(255, 255, 0 , 0),
                    Blink = true,
                    Alignment = TextAlignment.Right,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 0,
                    Visible = false
                },
                // ADIABAT_TEMP
                new LabelSpec
                {
                    Id = "ADIABAT_TEMP",
                    Location = new System.Drawing.Point(402, 510),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // ZONE2_ENV_TEMP
                new LabelSpec
                {
                    Id = "ZONE2_ENV_TEMP",
                    Location = new System.Drawing.Point(607, 355),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // ZONE2_EVMETAL_TEMP
                new LabelSpec
                {
                    Id = "ZONE2_EVMETAL_TEMP",
                    Location = new System.Drawing.Point(645, 295),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // VTF_IN_P
                new LabelSpec
                {
                    Id = "VTF_IN_P",
                    Location = new System.Drawing.Point(1180, 680),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // VTF_IN_M
                new LabelSpec
                {
                    Id = "VTF_IN_M",
                    Location = new System.Drawing.Point(1180, 710),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // VTF_IN_Q
                new LabelSpec
                {
                    Id = "VTF_IN_Q",
                    Location = new System.Drawing.Point(1180, 740),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // VTF_OUT_P
                new LabelSpec
                {
                    Id = "VTF_OUT_P",
                    Location = new System.Drawing.Point(1290, 500),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // VTF_OUT_M
                new LabelSpec
                {
                    Id = "VTF_OUT_M",
                    Location = new System.Drawing.Point(1290, 530),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // VTF_OUT_Q
                new LabelSpec
                {
                    Id = "VTF_OUT_Q",
                    Location = new System.Drawing.Point(1290, 560),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // VTF_SPD
                new LabelSpec
                {
                    Id = "VTF_SPD",
                    Location = new System.Drawing.Point(1290, 650),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // AIR_COLLECTOR_P
                new LabelSpec
                {
                    Id = "AIR_COLLECTOR_P",
                    Location = new System.Drawing.Point(655, 760),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // BAG_PLENUM_P
                new LabelSpec
                {
                    Id = "BAG_PLENUM_P",
                    Location = new System.Drawing.Point(403, 735),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // GAS_AIRBOX_P
                new LabelSpec
                {
                    Id = "GAS_AIRBOX_P",
                    Location = new System.Drawing.Point(230, 500),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // BAG_PLENUM_Q
                new LabelSpec
                {
                    Id = "BAG_PLENUM_Q",
                    Location = new System.Drawing.Point(403, 765),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // GAS_AIRBOX_Q
                new LabelSpec
                {
                    Id = "GAS_AIRBOX_Q",
                    Location = new System.Drawing.Point(230, 530),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // FURNACE_P
                new LabelSpec
                {
                    Id = "FURNACE_P",
                    Location = new System.Drawing.Point(402, 250),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // EVAP2_IN_P
                new LabelSpec
                {
                    Id = "EVAP2_IN_P",
                    Location = new System.Drawing.Point(645, 175),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // ZONE2_OUT_P
                new LabelSpec
                {
                    Id = "ZONE2_OUT_P",
                    Location = new System.Drawing.Point(645, 455),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // VTI_SUC_DUCT_P
                new LabelSpec
                {
                    Id = "VTI_SUC_DUCT_P",
                    Location = new System.Drawing.Point(820, 545),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // VTI_IN_P
                new LabelSpec
                {
                    Id = "VTI_IN_P",
                    Location = new System.Drawing.Point(940, 680),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // VTI_IN_M
                new LabelSpec
                {
                    Id = "VTI_IN_M",
                    Location = new System.Drawing.Point(940, 710),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // VTI_IN_Q
                new LabelSpec
                {
                    Id = "VTI_IN_Q",
                    Location = new System.Drawing.Point(940, 740),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // VTI_OUT_P
                new LabelSpec
                {
                    Id = "VTI_OUT_P",
                    Location = new System.Drawing.Point(1093, 500),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // VTI_OUT_M
                new LabelSpec
                {
                    Id = "VTI_OUT_M",
                    Location = new System.Drawing.Point(1093, 530),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // VTI_OUT_Q
                new LabelSpec
                {
                    Id = "VTI_OUT_Q",
                    Location = new System.Drawing.Point(1093, 560),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // STACK_BASE_P
                new LabelSpec
                {
                    Id = "STACK_BASE_P",
                    Location = new System.Drawing.Point(1093, 440),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // VTI_SPD
                new LabelSpec
                {
                    Id = "VTI_SPD",
                    Location = new System.Drawing.Point(1070, 650),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
            }
        };
        // The fourth layout is layout 1 without the ECO temperature group: ECO_WITEMP, ECO_GOTEMP,
        // ECO_WOTEMP and ECO_GITEMP. That gives 59 minus 4, or 55 entries. The APH entries stay
        // where layout 1 puts them. The four APH temperatures sit at x 900, y 320 to 410, and
        // APH_AIR_IN_P and APH_AIR_OUT_P sit at x 820, y 495 and 220. Layouts 3 and 4 are
        // complements on these two groups: each removes one group and keeps the other exactly as
        // in layout 1.
        Labels_BoilerAcuo4 = new LabelCollection()
        {
            Labels = new LabelSpec[]
            {
                // DOME_PRESSURE
                new LabelSpec
                {
                    // SECVALVE_FLOW1 at (710, 30) and SECVALVE_FLOW2 at (470, 135) are set up
                    // identically in all five Acuo layouts. Both have Blink true, Visible false,
                    // white text on an opaque red background (alpha 255), and FixedWidth 0. They
                    // differ only in position and alignment: the first is Left-aligned and the
                    // second Right-aligned. Since they start hidden, neither appears unless code
                    // outside this constructor changes Visible.
                    Id = "DOME_PRESSURE",
                    Location = new System.Drawing.Point(330, 40),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(100, 120, 216, 239),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 130,
                    Visible = true
                },
                // STEAM_SH_TEMP
                new LabelSpec
                {
                    Id = "STEAM_SH_TEMP",
                    Location = new System.Drawing.Point(330, 70),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(100, 120, 216, 239),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 130,
                    Visible = true
                },
                // COMB_SOURCE_TEMP
                new LabelSpec
                {
                    Id = "COMB_SOURCE_TEMP",
                    Location = new System.Drawing.Point(402, 400),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // ZONE1_GO_TEMP
                new LabelSpec
                {
                    Id = "ZONE1_GO_TEMP",
                    Location = new System.Drawing.Point(402, 210),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // STEAM_SAT_TEMP
                new LabelSpec
                {
                    Id = "STEAM_SAT_TEMP",
                    Location = new System.Drawing.Point(650, 110),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(100, 255, 255, 0),
                    Blink = false,
                    Alignment = TextAlignment.Left,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 0,
                    Visible = true
                },
                // STEAM_FLOW
                new LabelSpec
                {
                    Id = "STEAM_FLOW",
                    Location = new System.Drawing.Point(330, 10),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(100, 120, 216, 239),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 130,
                    Visible = true
                },
                // FUEL_FLOW1
                new LabelSpec
                {
                    Id = "FUEL_FLOW1",
                    Location = new System.Drawing.Point(190, 200),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(100, 120, 216, 239),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 130,
                    Visible = true
                },
                // FUEL_FLOW2
                new LabelSpec
                {
                    Id = "FUEL_FLOW2",
                    Location = new System.Drawing.Point(190, 230),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(100, 120, 216, 239),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 130,
                    Visible = true
                },
                // SECVALVE_FLOW1
                new LabelSpec
                {
                    Id = "SECVALVE_FLOW1",
                    Location = new System.Drawing.Point(710, 30),
                    ForeColor = System.Drawing.Color.FromArgb(255, 255, 255, 255),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(255, 255, 0 , 0),
                    Blink = true,
                    Alignment = TextAlignment.Left,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 0,
                    Visible = false
                },
                // FEEDWATER_FLOW
                new LabelSpec
                {
                    Id = "FEEDWATER_FLOW",
                    Location = new System.Drawing.Point(930, 30),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = true,
                    BackColor = System.Drawing.Color.FromArgb(150, 0, 0, 0),
                    Blink = false,
                    Alignment = TextAlignment.Left,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 0,
                    Visible = true
                },
                // STACK_TEMP
                new LabelSpec
                {
                    Id = "STACK_TEMP",
                    Location = new System.Drawing.Point(1093, 250),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // AIR_TEMP
                new LabelSpec
                {
                    Id = "AIR_TEMP",
                    Location = new System.Drawing.Point(403, 705),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // PURGE_FLOW
                new LabelSpec
                {
                    Id = "PURGE_FLOW",
                    Location = new System.Drawing.Point(650, 714),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Left,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 0,
                    Visible = true
                },
                // LAMBDA
                new LabelSpec
                {
                    Id = "LAMBDA",
                    Location = new System.Drawing.Point(190, 260),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(100, 120, 216, 239),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 130,
                    Visible = true
                },
                // FUEL_MOISTURE
                new LabelSpec
                {
                    Id = "FUEL_MOISTURE",
                    Location = new System.Drawing.Point(190, 290),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(100, 120, 216, 239),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 130,
                    Visible = true
                },
                // ZONE1_WW_TEMP
                new LabelSpec
                {
                    Id = "ZONE1_WW_TEMP",
                    Location = new System.Drawing.Point(402, 310),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // APH_GITEMP
                new LabelSpec
                {
                    Id = "APH_GITEMP",
                    Location = new System.Drawing.Point(900, 320),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = true,
                    BackColor = System.Drawing.Color.FromArgb(150, 0, 0, 0),
                    Blink = false,
                    Alignment = TextAlignment.Left,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 0,
                    Visible = true
                },
                // APH_GOTEMP
                new LabelSpec
                {
                    Id = "APH_GOTEMP",
                    Location = new System.Drawing.Point(900, 350),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = true,
                    BackColor = System.Drawing.Color.FromArgb(150, 0, 0, 0),
                    Blink = false,
                    Alignment = TextAlignment.Left,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 0,
                    Visible = true
                },
                // APH_AITEMP
                new LabelSpec
                {
                    Id = "APH_AITEMP",
                    Location = new System.Drawing.Point(900, 380),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = true,
                    BackColor = System.Drawing.Color.FromArgb(150, 0, 0, 0),
                    Blink = false,
                    Alignment = TextAlignment.Left,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 0,
                    Visible = true
                },
                // APH_AOTEMP
                new LabelSpec
                {
                    Id = "APH_AOTEMP",
                    Location = new System.Drawing.Point(900, 410),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(100, 255, 128, 64),
                    Blink = false,
                    Alignment = TextAlignment.Left,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 0,
                    Visible = true
                },
                // WATER_TDS
                new LabelSpec
                {
                    Id = "WATER_TDS",
                    Location = new System.Drawing.Point(650, 505),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Left,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 0,
                    Visible = true
                },
                // STEAM_QUALITY
                new LabelSpec
                {
                    Id = "STEAM_QUALITY",
                    Location = new System.Drawing.Point(330, 100),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(100, 120, 216, 239),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 130,
                    Visible = true
                },
                // SH_GO_TEMP
                new LabelSpec
                {
                    Id = "SH_GO_TEMP",
                    Location = new System.Drawing.Point(645, 210),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // ZONE2_GO_TEMP
                new LabelSpec
                {
                    Id = "ZONE2_GO_TEMP",
                    Location = new System.Drawing.Point(645, 420),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // ZONE1_ENV_TEMP
                new LabelSpec
                {
                    Id = "ZONE1_ENV_TEMP",
                    Location = new System.Drawing.Point(470, 355),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // SECVALVE_FLOW2
                new LabelSpec
                {
                    Id = "SECVALVE_FLOW2",
                    Location = new System.Drawing.Point(470, 135),
                    ForeColor = System.Drawing.Color.FromArgb(255, 255, 255, 255),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(255, 255, 0 , 0),
                    Blink = true,
                    Alignment = TextAlignment.Right,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 0,
                    Visible = false
                },
                // ADIABAT_TEMP
                new LabelSpec
                {
                    Id = "ADIABAT_TEMP",
                    Location = new System.Drawing.Point(402, 510),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // ZONE2_ENV_TEMP
                new LabelSpec
                {
                    Id = "ZONE2_ENV_TEMP",
                    Location = new System.Drawing.Point(607, 355),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // ZONE2_EVMETAL_TEMP
                new LabelSpec
                {
                    Id = "ZONE2_EVMETAL_TEMP",
                    Location = new System.Drawing.Point(645, 295),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // VTF_IN_P
                new LabelSpec
                {
                    Id = "VTF_IN_P",
                    Location = new System.Drawing.Point(1180, 680),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // VTF_IN_M
                new LabelSpec
                {
                    Id = "VTF_IN_M",
                    Location = new System.Drawing.Point(1180, 710),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // VTF_IN_Q
                new LabelSpec
                {
                    Id = "VTF_IN_Q",
                    Location = new System.Drawing.Point(1180, 740),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // VTF_OUT_P
                new LabelSpec
                {
                    Id = "VTF_OUT_P",
                    Location = new System.Drawing.Point(1290, 500),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // VTF_OUT_M
                new LabelSpec
                {
                    Id = "VTF_OUT_M",
                    Location = new System.Drawing.Point(1290, 530),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // VTF_OUT_Q
                new LabelSpec
                {
                    Id = "VTF_OUT_Q",
                    Location = new System.Drawing.Point(1290, 560),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // VTF_SPD
                new LabelSpec
                {
                    Id = "VTF_SPD",
                    Location = new System.Drawing.Point(1290, 650),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // APH_AIR_IN_P
                new LabelSpec
                {
                    Id = "APH_AIR_IN_P",
                    Location = new System.Drawing.Point(820, 495),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // APH_AIR_OUT_P
                new LabelSpec
                {
                    Id = "APH_AIR_OUT_P",
                    Location = new System.Drawing.Point(820, 220),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // AIR_COLLECTOR_P
                new LabelSpec
                {
                    Id = "AIR_COLLECTOR_P",
                    Location = new System.Drawing.Point(655, 760),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // BAG_PLENUM_P
                new LabelSpec
                {
                    Id = "BAG_PLENUM_P",
                    Location = new System.Drawing.Point(403, 735),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // GAS_AIRBOX_P
                new LabelSpec
                {
                    Id = "GAS_AIRBOX_P",
                    Location = new System.Drawing.Point(230, 500),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // BAG_PLENUM_Q
                new LabelSpec
                {
                    Id = "BAG_PLENUM_Q",
                    Location = new System.Drawing.Point(403, 765),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // GAS_AIRBOX_Q
                new LabelSpec
                {
                    Id = "GAS_AIRBOX_Q",
                    Location = new System.Drawing.Point(230, 530),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // FURNACE_P
                new LabelSpec
                {
                    Id = "FURNACE_P",
                    Location = new System.Drawing.Point(402, 250),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // EVAP2_IN_P
                new LabelSpec
                {
                    Id = "EVAP2_IN_P",
                    Location = new System.Drawing.Point(645, 175),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // ZONE2_OUT_P
                new LabelSpec
                {
                    Id = "ZONE2_OUT_P",
                    Location = new System.Drawing.Point(645, 455),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // VTI_SUC_DUCT_P
                new LabelSpec
                {
                    Id = "VTI_SUC_DUCT_P",
                    Location = new System.Drawing.Point(820, 545),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // VTI_IN_P
                new LabelSpec
                {
                    Id = "VTI_IN_P",
                    Location = new System.Drawing.Point(940, 680),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // VTI_IN_M
                new LabelSpec
                {
                    Id = "VTI_IN_M",
                    Location = new System.Drawing.Point(940, 710),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // VTI_IN_Q
                new LabelSpec
                {
                    Id = "VTI_IN_Q",
                    Location = new System.Drawing.Point(940, 740),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // VTI_OUT_P
                new LabelSpec
                {
                    Id = "VTI_OUT_P",
                    Location = new System.Drawing.Point(1093, 500),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // VTI_OUT_M
                new LabelSpec
                {
                    Id = "VTI_OUT_M",
                    Location = new System.Drawing.Point(1093, 530),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // VTI_OUT_Q
                new LabelSpec
                {
                    Id = "VTI_OUT_Q",
                    Location = new System.Drawing.Point(1093, 560),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // STACK_BASE_P
                new LabelSpec
                {
                    Id = "STACK_BASE_P",
                    Location = new System.Drawing.Point(1093, 440),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // VTI_SPD
                new LabelSpec
                {
                    Id = "VTI_SPD",
                    Location = new System.Drawing.Point(1070, 650),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
            }
        };
        // The fifth layout drops both groups: the four ECO temperatures removed in layout 4 and
        // the six APH entries removed in layout 3. That gives 59 minus 4 minus 6, or 49 entries.
        // Every entry that remains matches layout 1 exactly. Among these, VTI_SUC_DUCT_P stays at
        // (820, 545) and STACK_BASE_P at (1093, 440). This array is therefore the set of entries
        // common to all four other Acuo layouts, apart from the positions that layout 2 moves.
        Labels_BoilerAcuo5 = new LabelCollection()
        {
            Labels = new LabelSpec[]
            {
                // DOME_PRESSURE
                new LabelSpec
                {
                    // Across the file, FixedWidth 0 appears only on Left- or Right-aligned
                    // entries. These are STEAM_SAT_TEMP, FEEDWATER_FLOW, PURGE_FLOW, WATER_TDS,
                    // the two SECVALVE entries, the APH temperatures, and the ECO temperatures in
                    // layouts 1 and 3. Every Center-aligned entry carries a nonzero width of 130,
                    // 120, or 100 (100 only in layout 2). Left-aligned entries can also be fixed,
                    // as the ECO group in layout 2 shows with 130. Keep this pairing in mind when
                    // changing an entry's Alignment.
                    Id = "DOME_PRESSURE",
                    Location = new System.Drawing.Point(330, 40),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(100, 120, 216, 239),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 130,
                    Visible = true
                },
                // STEAM_SH_TEMP
                new LabelSpec
                {
                    Id = "STEAM_SH_TEMP",
                    Location = new System.Drawing.Point(330, 70),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(100, 120, 216, 239),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 130,
                    Visible = true
                },
                // COMB_SOURCE_TEMP
                new LabelSpec
                {
                    Id = "COMB_SOURCE_TEMP",
                    Location = new System.Drawing.Point(402, 400),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // ZONE1_GO_TEMP
                new LabelSpec
                {
                    Id = "ZONE1_GO_TEMP",
                    Location = new System.Drawing.Point(402, 210),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // STEAM_SAT_TEMP
                new LabelSpec
                {
                    Id = "STEAM_SAT_TEMP",
                    Location = new System.Drawing.Point(650, 110),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(100, 255, 255, 0),
                    Blink = false,
                    Alignment = TextAlignment.Left,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 0,
                    Visible = true
                },
                // STEAM_FLOW
                new LabelSpec
                {
                    Id = "STEAM_FLOW",
                    Location = new System.Drawing.Point(330, 10),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(100, 120, 216, 239),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 130,
                    Visible = true
                },
                // FUEL_FLOW1
                new LabelSpec
                {
                    Id = "FUEL_FLOW1",
                    Location = new System.Drawing.Point(190, 200),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(100, 120, 216, 239),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 130,
                    Visible = true
                },
                // FUEL_FLOW2
                new LabelSpec
                {
                    Id = "FUEL_FLOW2",
                    Location = new System.Drawing.Point(190, 230),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(100, 120, 216, 239),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 130,
                    Visible = true
                },
                // SECVALVE_FLOW1
                new LabelSpec
                {
                    Id = "SECVALVE_FLOW1",
                    Location = new System.Drawing.Point(710, 30),
                    ForeColor = System.Drawing.Color.FromArgb(255, 255, 255, 255),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(255, 255, 0 , 0),
                    Blink = true,
                    Alignment = TextAlignment.Left,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 0,
                    Visible = false
                },
                // FEEDWATER_FLOW
                new LabelSpec
                {
                    Id = "FEEDWATER_FLOW",
                    Location = new System.Drawing.Point(930, 30),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = true,
                    BackColor = System.Drawing.Color.FromArgb(150, 0, 0, 0),
                    Blink = false,
                    Alignment = TextAlignment.Left,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 0,
                    Visible = true
                },
                // STACK_TEMP
                new LabelSpec
                {
                    Id = "STACK_TEMP",
                    Location = new System.Drawing.Point(1093, 250),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // AIR_TEMP
                new LabelSpec
                {
                    Id = "AIR_TEMP",
                    Location = new System.Drawing.Point(403, 705),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // PURGE_FLOW
                new LabelSpec
                {
                    Id = "PURGE_FLOW",
                    Location = new System.Drawing.Point(650, 714),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Left,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 0,
                    Visible = true
                },
                // LAMBDA
                new LabelSpec
                {
                    Id = "LAMBDA",
                    Location = new System.Drawing.Point(190, 260),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(100, 120, 216, 239),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 130,
                    Visible = true
                },
                // FUEL_MOISTURE
                new LabelSpec
                {
                    Id = "FUEL_MOISTURE",
                    Location = new System.Drawing.Point(190, 290),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(100, 120, 216, 239),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 130,
                    Visible = true
                },
                // ZONE1_WW_TEMP
                new LabelSpec
                {
                    Id = "ZONE1_WW_TEMP",
                    Location = new System.Drawing.Point(402, 310),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // WATER_TDS
                new LabelSpec
                {
                    Id = "WATER_TDS",
                    Location = new System.Drawing.Point(650, 505),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Left,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 0,
                    Visible = true
                },
                // STEAM_QUALITY
                new LabelSpec
                {
                    Id = "STEAM_QUALITY",
                    Location = new System.Drawing.Point(330, 100),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(100, 120, 216, 239),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 130,
                    Visible = true
                },
                // SH_GO_TEMP
                new LabelSpec
                {
                    Id = "SH_GO_TEMP",
                    Location = new System.Drawing.Point(645, 210),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // ZONE2_GO_TEMP
                new LabelSpec
                {
                    Id = "ZONE2_GO_TEMP",
                    Location = new System.Drawing.Point(645, 420),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // ZONE1_ENV_TEMP
                new LabelSpec
                {
                    Id = "ZONE1_ENV_TEMP",
                    Location = new System.Drawing.Point(470, 355),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // SECVALVE_FLOW2
                new LabelSpec
                {
                    Id = "SECVALVE_FLOW2",
                    Location = new System.Drawing.Point(470, 135),
                    ForeColor = System.Drawing.Color.FromArgb(255, 255, 255, 255),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(255, 255, 0 , 0),
                    Blink = true,
                    Alignment = TextAlignment.Right,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 0,
                    Visible = false
                },
                // ADIABAT_TEMP
                new LabelSpec
                {
                    Id = "ADIABAT_TEMP",
                    Location = new System.Drawing.Point(402, 510),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // ZONE2_ENV_TEMP
                new LabelSpec
                {
                    Id = "ZONE2_ENV_TEMP",
                    Location = new System.Drawing.Point(607, 355),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // ZONE2_EVMETAL_TEMP
                new LabelSpec
                {
                    Id = "ZONE2_EVMETAL_TEMP",
                    Location = new System.Drawing.Point(645, 295),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // VTF_IN_P
                new LabelSpec
                {
                    Id = "VTF_IN_P",
                    Location = new System.Drawing.Point(1180, 680),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // VTF_IN_M
                new LabelSpec
                {
                    Id = "VTF_IN_M",
                    Location = new System.Drawing.Point(1180, 710),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // VTF_IN_Q
                new LabelSpec
                {
                    Id = "VTF_IN_Q",
                    Location = new System.Drawing.Point(1180, 740),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // VTF_OUT_P
                new LabelSpec
                {
                    Id = "VTF_OUT_P",
                    Location = new System.Drawing.Point(1290, 500),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // VTF_OUT_M
                new LabelSpec
                {
                    Id = "VTF_OUT_M",
                    Location = new System.Drawing.Point(1290, 530),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // VTF_OUT_Q
                new LabelSpec
                {
                    Id = "VTF_OUT_Q",
                    Location = new System.Drawing.Point(1290, 560),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // VTF_SPD
                new LabelSpec
                {
                    Id = "VTF_SPD",
                    Location = new System.Drawing.Point(1290, 650),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // AIR_COLLECTOR_P
                new LabelSpec
                {
                    Id = "AIR_COLLECTOR_P",
                    Location = new System.Drawing.Point(655, 760),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // BAG_PLENUM_P
                new LabelSpec
                {
                    Id = "BAG_PLENUM_P",
                    Location = new System.Drawing.Point(403, 735),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // GAS_AIRBOX_P
                new LabelSpec
                {
                    Id = "GAS_AIRBOX_P",
                    Location = new System.Drawing.Point(230, 500),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // BAG_PLENUM_Q
                new LabelSpec
                {
                    Id = "BAG_PLENUM_Q",
                    Location = new System.Drawing.Point(403, 765),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // GAS_AIRBOX_Q
                new LabelSpec
                {
                    Id = "GAS_AIRBOX_Q",
                    Location = new System.Drawing.Point(230, 530),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // FURNACE_P
                new LabelSpec
                {
                    Id = "FURNACE_P",
                    Location = new System.Drawing.Point(402, 250),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // EVAP2_IN_P
                new LabelSpec
                {
                    Id = "EVAP2_IN_P",
                    Location = new System.Drawing.Point(645, 175),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // ZONE2_OUT_P
                new LabelSpec
                {
                    Id = "ZONE2_OUT_P",
                    Location = new System.Drawing.Point(645, 455),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // VTI_SUC_DUCT_P
                new LabelSpec
                {
                    Id = "VTI_SUC_DUCT_P",
                    Location = new System.Drawing.Point(820, 545),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // VTI_IN_P
                new LabelSpec
                {
                    Id = "VTI_IN_P",
                    Location = new System.Drawing.Point(940, 680),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // VTI_IN_M
                new LabelSpec
                {
                    Id = "VTI_IN_M",
                    Location = new System.Drawing.Point(940, 710),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // VTI_IN_Q
                new LabelSpec
                {
                    Id = "VTI_IN_Q",
                    Location = new System.Drawing.Point(940, 740),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // VTI_OUT_P
                new LabelSpec
                {
                    Id = "VTI_OUT_P",
                    Location = new System.Drawing.Point(1093, 500),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // VTI_OUT_M
                new LabelSpec
                {
                    Id = "VTI_OUT_M",
                    Location = new System.Drawing.Point(1093, 530),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // VTI_OUT_Q
                new LabelSpec
                {
                    Id = "VTI_OUT_Q",
                    Location = new System.Drawing.Point(1093, 560),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // STACK_BASE_P
                new LabelSpec
                {
                    Id = "STACK_BASE_P",
                    Location = new System.Drawing.Point(1093, 440),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
                // VTI_SPD
                new LabelSpec
                {
                    Id = "VTI_SPD",
                    Location = new System.Drawing.Point(1070, 650),
                    ForeColor = System.Drawing.Color.FromArgb(255, 0, 0, 0),
                    BackTransparent = false,
                    BackColor = System.Drawing.Color.FromArgb(110, 255, 255, 255),
                    Blink = false,
                    Alignment = TextAlignment.Center,
                    Padding = new System.Windows.Forms.Padding(8, 4, 8, 4),
                    FixedWidth = 120,
                    Visible = true
                },
            }
        };
        // Labels_BoilerHumo1 gets Array.Empty<LabelSpec>(), a shared zero-length array rather than
        // null. Reading Labels.Length gives 0, and a foreach over it runs no iterations. Any
        // consumer of this collection therefore places no labels. Adding entries means replacing
        // this expression with a LabelSpec array like the Acuo ones, since the shared empty array
        // cannot grow.
        Labels_BoilerHumo1 = new LabelCollection()
        {
            Labels = Array.Empty<LabelSpec>()
        };
    }
}
