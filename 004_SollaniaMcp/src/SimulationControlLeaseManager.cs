/*
 * Grants one exclusive control lease at a time, identified by a random hex token, with a
 * time-to-live that each successful validation extends. One lock guards all state. Expiry is lazy:
 * each public operation first clears a lease whose deadline has passed, so no timer is needed.
 * Callers acquire a lease and then present its ID to ValidateAndRenew or Release, while Revoke
 * drops any lease unconditionally.
 */
namespace Sollania.Mcp;

public sealed class SimulationControlLeaseManager
{
    private readonly Lock _sync = new();
    private string? _leaseId;
    private string? _owner;
    private DateTime _expiresAtUtc;
    /// <summary>
    /// This is kept apart from the deadline so renewals reuse the TTL chosen at acquisition; the
    /// first Acquire replaces the 300-second default.
    /// </summary>
    private int _ttlSeconds = 300;

    public string? Owner
    {
        get
        {
            lock (_sync)
            {
                ExpireIfNeeded();
                return _owner;
            }
        }
    }

    public ControlLeaseResult Acquire(string owner, int ttlSeconds)
    {
        owner = owner?.Trim() ?? string.Empty;
        if (owner.Length == 0)
        {
            return Failure("Owner is required.");
        }

        // Requested TTLs are bounded; for example, 10 becomes 30 and 7200 becomes 3600.
        ttlSeconds = Math.Clamp(ttlSeconds, 30, 3600);
        lock (_sync)
        {
            ExpireIfNeeded();
            if (_leaseId is not null)
            {
                return Failure($"Control is already leased to '{_owner}' until {_expiresAtUtc:O}.");
            }

            // 24 random bytes give a 48-character uppercase hex lease ID.
            _leaseId = Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(24));
            _owner = owner;
            _ttlSeconds = ttlSeconds;
            _expiresAtUtc = DateTime.UtcNow.AddSeconds(ttlSeconds);
            return Current(true, "Control lease acquired.");
        }
    }

    public ControlLeaseResult Release(string? leaseId)
    {
        lock (_sync)
        {
            ExpireIfNeeded();
            if (_leaseId is null)
            {
                return Failure("There is no active control lease.");
            }

            if (!FixedEquals(_leaseId, leaseId))
            {
                return Failure("The lease identifier is not valid.");
            }

            var owner = _owner;
            Clear();
            // The result names the former owner but carries no lease ID or expiry.
            return new ControlLeaseResult
            {
                Success = true,
                Message = "Control lease released.",
                Owner = owner,
            };
        }
    }

    public bool ValidateAndRenew(string? leaseId, out string error)
    {
        lock (_sync)
        {
            ExpireIfNeeded();
            if (_leaseId is null)
            {
                error = "No active control lease. Call acquire_simulation_control first.";
                return false;
            }

            if (!FixedEquals(_leaseId, leaseId))
            {
                error = "The lease identifier is invalid or belongs to another controller.";
                return false;
            }

            // Expiry slides: a lease acquired with 60 seconds and validated 50 seconds in now
            // expires 60 seconds after this call, not 10.
            _expiresAtUtc = DateTime.UtcNow.AddSeconds(_ttlSeconds);
            error = string.Empty;
            return true;
        }
    }

    public void Revoke()
    {
        lock (_sync) Clear();
    }

    private ControlLeaseResult Current(bool success, string message) => new()
    {
        Success = success,
        Message = message,
        LeaseId = _leaseId,
        Owner = _owner,
        ExpiresAtUtc = _expiresAtUtc,
    };

    private static ControlLeaseResult Failure(string message) => new() { Success = false, Message = message };

    private void ExpireIfNeeded()
    {
        if (_leaseId is not null && DateTime.UtcNow >= _expiresAtUtc)
        {
            Clear();
        }
    }

    private void Clear()
    {
        _leaseId = null;
        _owner = null;
        _expiresAtUtc = default;
    }

    private static bool FixedEquals(string left, string? right)
    {
        if (right is null)
        {
            return false;
        }

        var leftBytes = System.Text.Encoding.UTF8.GetBytes(left);
        var rightBytes = System.Text.Encoding.UTF8.GetBytes(right);
        // The comparison runs on UTF-8 bytes with a constant-time check, and a null candidate
        // never matches.
        return leftBytes.Length == rightBytes.Length
               && System.Security.Cryptography.CryptographicOperations.FixedTimeEquals(leftBytes, rightBytes);
    }
}
