// Stand-in for the Steamworks interop's SteamID: the 64-bit Steam identifier as a class that the game may
// leave null, with its real bit layout (account id in bits 0-31, instance in 32-51, account type in 52-55,
// universe in 56-63). Two ids are equal when their 64 bits are.
using System;

namespace Cyrotor.Interop.Steamworks
{
    [Serializable]
    public class SteamID : IEquatable<SteamID>
    {
        public static readonly SteamID Zero = new SteamID(0UL);

        public static readonly SteamID Nil = new SteamID(0UL);

        private readonly ulong value;

        public SteamID(ulong value)
        {
            this.value = value;
        }

        public uint AccountID
        {
            get { return (uint)(this.value & 0xFFFFFFFFUL); }
        }

        public uint AccountInstance
        {
            get { return (uint)((this.value >> 32) & 0xFFFFFUL); }
        }

        public EAccountType AccountType
        {
            get { return (EAccountType)((this.value >> 52) & 0xFUL); }
        }

        public EUniverse Universe
        {
            get { return (EUniverse)((this.value >> 56) & 0xFFUL); }
        }

        /// <summary>As Steam judges an id: a known type and universe, and the account and instance that type needs.</summary>
        public bool IsValid
        {
            get
            {
                EAccountType type = this.AccountType;
                if (type <= EAccountType.k_EAccountTypeInvalid || type >= EAccountType.k_EAccountTypeMax)
                {
                    return false;
                }

                if (this.Universe <= EUniverse.k_EUniverseInvalid || this.Universe >= EUniverse.k_EUniverseMax)
                {
                    return false;
                }

                switch (type)
                {
                    case EAccountType.k_EAccountTypeIndividual:
                        return this.AccountID != 0 && this.AccountInstance <= 4;
                    case EAccountType.k_EAccountTypeClan:
                        return this.AccountID != 0 && this.AccountInstance == 0;
                    case EAccountType.k_EAccountTypeGameServer:
                        return this.AccountID != 0;
                    default:
                        return true;
                }
            }
        }

        public static explicit operator ulong(SteamID steamID)
        {
            return steamID.value;
        }

        public static bool operator ==(SteamID left, SteamID right)
        {
            if (ReferenceEquals(left, right))
            {
                return true;
            }

            if (ReferenceEquals(left, null) || ReferenceEquals(right, null))
            {
                return false;
            }

            return left.value == right.value;
        }

        public static bool operator !=(SteamID left, SteamID right)
        {
            return !(left == right);
        }

        public bool Equals(SteamID other)
        {
            return !ReferenceEquals(other, null) && this.value == other.value;
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as SteamID);
        }

        public override int GetHashCode()
        {
            return this.value.GetHashCode();
        }

        public override string ToString()
        {
            return this.value.ToString();
        }
    }
}
