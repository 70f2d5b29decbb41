/*
 * Names the three phases a remote plant session can report.
 */
namespace Sollania.Engine.Hosting.RemotePlant;

public enum RemotePlantSessionPhase
{
    Standalone,
    Active,
    Stale,
}
