/*
 * Holds five optional equipment slot ids as an immutable value. Its equality, hash and text form
 * all come from one pipe-joined key, so two gears are equal when every slot id matches ordinally.
 * Null ids are stored as empty strings, and an empty string marks an unused slot.
 */
using System;

namespace WalkingSkeleton.Appearance;

public readonly struct Gear : IEquatable<Gear>
{
    private readonly string? _armourId;
    private readonly string? _shieldId;
    private readonly string? _weaponId;
    private readonly string? _hatId;
    private readonly string? _maskId;

    public Gear(string? armourId, string? shieldId, string? weaponId, string? hatId, string? maskId)
    {
        _armourId = armourId ?? "";
        _shieldId = shieldId ?? "";
        _weaponId = weaponId ?? "";
        _hatId = hatId ?? "";
        _maskId = maskId ?? "";
    }

    public static Gear None => new("", "", "", "", "");
    /// <summary>
    /// The fields are null only in default(Gear), and these getters read that as empty, so
    /// default(Gear) equals None.
    /// </summary>
    public string ArmourId => _armourId ?? "";
    public string ShieldId => _shieldId ?? "";
    public string WeaponId => _weaponId ?? "";
    public string HatId => _hatId ?? "";
    public string MaskId => _maskId ?? "";
    public bool IsEmpty => ArmourId.Length == 0
                           && ShieldId.Length == 0
                           && WeaponId.Length == 0
                           && HatId.Length == 0
                           && MaskId.Length == 0;
    /// <summary>
    /// For example, armour "a" and weapon "w" with the other slots empty give "a||w||".
    /// </summary>
    public string Key => $"{ArmourId}|{ShieldId}|{WeaponId}|{HatId}|{MaskId}";

    public bool Equals(Gear other)
    {
        return string.Equals(Key, other.Key, StringComparison.Ordinal);
    }

    public override bool Equals(object? obj)
    {
        return obj is Gear gear && Equals(gear);
    }

    public override int GetHashCode()
    {
        // Hashing the same key with the ordinal comparer keeps the hash in step with Equals.
        return StringComparer.Ordinal.GetHashCode(Key);
    }

    public override string ToString()
    {
        return Key;
    }

    public static bool operator ==(Gear left, Gear right)
    {
        return left.Equals(right);
    }

    public static bool operator !=(Gear left, Gear right)
    {
        return !left.Equals(right);
    }
}
