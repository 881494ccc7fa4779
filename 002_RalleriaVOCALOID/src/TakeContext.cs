/*
 * Immutable key for a take, made of a voice bank and a lane. Two contexts are equal when the voice
 * banks' CompID values and the lanes match, so different VoiceBank objects sharing a CompID
 * compare equal. The hash is built from the same two values.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Ralleria.VOCALOID.VDM;

namespace Ralleria.VOCALOID
{
    public readonly struct TakeContext : IEquatable<TakeContext>
    {
        public TakeContext(VoiceBank voiceBank, int lane)
        {
            VoiceBank = voiceBank;
            Lane = lane;
        }

        public VoiceBank VoiceBank { get; }
        public int Lane { get; }

        public static bool operator ==(TakeContext left, TakeContext right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(TakeContext left, TakeContext right)
        {
            return !(left == right);
        }

        public override bool Equals([NotNullWhen(true)] object obj)
        {
            try
            {
                if (obj is null)
                {
                    return false;
                }

                // An argument that is not a TakeContext throws on this unboxing cast and is
                // reported as unequal.
                return Equals((TakeContext)obj);
            }
            catch (InvalidCastException)
            {
                return false;
            }
        }

        public bool Equals(TakeContext other)
        {
            return VoiceBank.CompID == other.VoiceBank.CompID && Lane == other.Lane;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // XORs the CompID hash with the lane hash, using the same fields that Equals
                // compares.
                return VoiceBank.CompID.GetHashCode(StringComparison.InvariantCulture) ^ Lane.GetHashCode();
            }
        }
    }
}
