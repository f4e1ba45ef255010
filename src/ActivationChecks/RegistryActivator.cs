/*
 * Writes one registry value in either the local-machine or the current-user hive as a reversible
 * tweak. ReadRecordAsync reads the current value into a StateHolder kept in _snapshot and an
 * ActivationRecord kept in LastRecord. ActivateAsync compares that snapshot with the expected
 * value and writes through BackendOps, and RevertAsync uses the same snapshot to restore or delete
 * the value. CheckAsync reads the registry again and compares string forms, without touching the
 * snapshot.
 */
using System;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using App.Accounts;
using Microsoft.Win32;
namespace ActivationChecks
{
    public sealed class RegistryActivator : ActionBase
    {
        private readonly bool _useHklm;
        private readonly string _registryPath;
        private readonly string _valueName;
        /// <summary>
        /// Compared by ToString against what is read back, so an int 1 and a stored string "1"
        /// count as equal.
        /// </summary>
        private readonly object _expectedValue;
        private readonly ValueFormat _format;
        private TweakState _state;
        /// <summary>
        /// The value as it was at the last read; null until Query has run, which RevertAsync treats
        /// as nothing to undo.
        /// </summary>
        private StateHolder? _snapshot;
        private readonly string _id;
        private readonly string _name;
        private readonly string _description;
        private readonly TweakCategory _category;
        public RegistryActivator(string id, string name, string description, bool useHklm, string registryPath, string valueName, object expectedValue, ValueFormat format = ValueFormat.DWord, TweakCategory category = TweakCategory.General)
        {
            _id = id;
            _name = name;
            _description = description;
            _useHklm = useHklm;
            _registryPath = registryPath;
            _valueName = valueName;
            _expectedValue = expectedValue;
            _format = format;
            _category = category;
        }
        public string Id => _id;
        public string Label => _name;
        public string Description => _description;
        public AccessMode Kind => AccessMode.Registry;
        public TweakCategory Category => _category;
        public TweakState State => _state;
        public string StatusMessage { get; private set; } = Defaults.Strings.Bq();
        public ActivationRecord? LastRecord { get; private set; }
        public object? ResultValue { get; private set; }
        public ExclusionEntry? Details { get; private set; }
        /// <summary>
        /// Chosen per call from _useHklm; the same hive serves reads, writes and deletes.
        /// </summary>
        private RegistryKey Hive() => _useHklm ? Registry.LocalMachine : Registry.CurrentUser;
        public Task<ActivationRecord> ReadRecordAsync(CancellationToken cancellationToken = default) =>
            Task.Run(Query, cancellationToken);
        public async Task<TweakOutcome> ActivateAsync(CancellationToken cancellationToken = default)
        {
            try
            {
                // The snapshot is taken only when no record exists yet. A later call therefore
                // keeps the original value for RevertAsync instead of the applied one.
                if (LastRecord == null)
                {
                    await ReadRecordAsync(cancellationToken);
                }
                // Already applied when the value was present and its string form matches, e.g. a
                // stored DWORD 1 read back as int 1 against expected 1 gives "1" == "1".
                if ((_snapshot?.IsActive ?? false) && _snapshot.Payload != null && _snapshot.Payload.ToString() == _expectedValue.ToString())
                {
                    _state = TweakState.Applied;
                    ResultValue = _expectedValue;
                    return TweakOutcome.NoChange;
                }
                _state = TweakState.Applying;
                bool ok = false;
                // The DWORD write needs both the DWord format and an int; any string goes to
                // SetStringAsync whatever the format.
                if (_format == ValueFormat.DWord && _expectedValue is int number)
                {
                    ok = await BackendOps.SetDwordAsync(Hive(), _registryPath, _valueName, number);
                }
                else if (_expectedValue is string text)
                {
                    ok = await BackendOps.SetStringAsync(Hive(), _registryPath, _valueName, text);
                }
                // Any other combination, such as DWord format with a long, performs no write and
                // leaves ok false, ending in Failed.
                if (ok)
                {
                    _state = TweakState.Applied;
                    ResultValue = _expectedValue;
                    return TweakOutcome.Success;
                }
                StatusMessage = Defaults.Strings.aiH();
                _state = TweakState.Failed;
                return TweakOutcome.Failed;
            }
            catch (Exception ex)
            {
                StatusMessage = ex.Message;
                _state = TweakState.Failed;
                return TweakOutcome.Failed;
            }
        }
        public Task<bool> CheckAsync(CancellationToken cancellationToken = default) =>
            Task.Run(Check, cancellationToken);
        public async Task<TweakOutcome> RevertAsync(CancellationToken cancellationToken = default)
        {
            if (_snapshot == null)
            {
                _state = TweakState.NotApplied;
                return TweakOutcome.NoChange;
            }
            try
            {
                _state = TweakState.Reverting;
                // A value absent at snapshot time is deleted rather than rewritten, returning the
                // key to how it was found.
                if (!_snapshot.IsActive)
                {
                    await BackendOps.DeleteValueAsync(Hive(), _registryPath, _valueName);
                    _state = TweakState.NotApplied;
                    return TweakOutcome.Success;
                }
                bool ok;
                // Non-string payloads under DWord format are converted to int; a payload
                // Convert.ToInt32 cannot handle throws and ends in Failed through the catch.
                if (_format == ValueFormat.DWord && _snapshot.Payload is not string)
                {
                    int number = Convert.ToInt32(_snapshot.Payload ?? 0);
                    ok = await BackendOps.SetDwordAsync(Hive(), _registryPath, _valueName, number);
                }
                else
                {
                    // Other formats write the payload's string form, falling back to the same
                    // default string StatusMessage starts with when the payload is null.
                    string text = _snapshot.Payload?.ToString() ?? Defaults.Strings.Bq();
                    ok = await BackendOps.SetStringAsync(Hive(), _registryPath, _valueName, text);
                }
                if (ok)
                {
                    _state = TweakState.NotApplied;
                    return TweakOutcome.Success;
                }
                StatusMessage = Defaults.Strings.aih();
                _state = TweakState.Failed;
                return TweakOutcome.Failed;
            }
            catch (Exception ex)
            {
                StatusMessage = ex.Message;
                _state = TweakState.Failed;
                return TweakOutcome.Failed;
            }
        }
        private ActivationRecord Query()
        {
            var holder = new StateHolder();
            holder.Format = _format;
            try
            {
                using var hive = Hive();
                // Opened read-only; a missing key and a missing value both leave the holder
                // inactive.
                using var key = hive.OpenSubKey(_registryPath, false);
                if (key != null)
                {
                    object? value = key.GetValue(_valueName, null);
                    if (value != null)
                    {
                        holder.IsActive = true;
                        holder.Payload = value;
                    }
                }
            }
            catch { }
            // Any read exception is swallowed, so an unreadable value is recorded the same as an
            // absent one, which RevertAsync then handles as a value to delete.
            _snapshot = holder;
            var record = new ActivationRecord();
            record.IsActive = holder.IsActive;
            record.Value = holder.Payload;
            // Snapshot stores the serialised holder, including its format, alongside the flag and
            // raw value.
            record.Snapshot = JsonSerializer.Serialize(holder);
            record.CheckedAt = DateTimeOffset.UtcNow;
            record.Key = Id;
            LastRecord = record;
            return LastRecord;
        }
        private bool Check()
        {
            try
            {
                using var hive = Hive();
                using var key = hive.OpenSubKey(_registryPath, false);
                // Unlike ProcessActivator.Check, which passes when its target is absent, a missing
                // key, a missing value or a read error here all report not applied.
                if (key == null)
                {
                    return false;
                }
                object? value = key.GetValue(_valueName, null);
                return value != null && value.ToString() == _expectedValue.ToString();
            }
            catch
            {
                return false;
            }
        }
    }
}
