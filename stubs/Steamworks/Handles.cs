// Stand-in for Steamworks.NET's handle types (PublishedFileId_t, UGCQueryHandle_t, UGCUpdateHandle_t,
// SteamAPICall_t, AppId_t): small value wrappers; an absent Steam only ever hands out their Invalid values.
using System;

namespace Steamworks
{
    [Serializable]
    public struct PublishedFileId_t
    {
        public ulong m_PublishedFileId;

        public PublishedFileId_t(ulong value)
        {
            m_PublishedFileId = value;
        }

        public override string ToString()
        {
            return m_PublishedFileId.ToString();
        }

        public override bool Equals(object other)
        {
            return other is PublishedFileId_t && this == (PublishedFileId_t)other;
        }

        public override int GetHashCode()
        {
            return m_PublishedFileId.GetHashCode();
        }

        public static bool operator ==(PublishedFileId_t x, PublishedFileId_t y)
        {
            return x.m_PublishedFileId == y.m_PublishedFileId;
        }

        public static bool operator !=(PublishedFileId_t x, PublishedFileId_t y)
        {
            return !(x == y);
        }

        public static explicit operator ulong(PublishedFileId_t that)
        {
            return that.m_PublishedFileId;
        }
    }

    /// <summary>
    /// This handle and the next two have no ==, !=, Equals or ToString here, unlike Steamworks.NET,
    /// so they can be compared only through their ulong field.
    /// </summary>
    [Serializable]
    public struct UGCQueryHandle_t
    {
        public static readonly UGCQueryHandle_t Invalid = new UGCQueryHandle_t(0xffffffffffffffffUL);

        public ulong m_UGCQueryHandle;

        public UGCQueryHandle_t(ulong value)
        {
            m_UGCQueryHandle = value;
        }
    }

    [Serializable]
    public struct UGCUpdateHandle_t
    {
        public static readonly UGCUpdateHandle_t Invalid = new UGCUpdateHandle_t(0xffffffffffffffffUL);

        public ulong m_UGCUpdateHandle;

        public UGCUpdateHandle_t(ulong value)
        {
            m_UGCUpdateHandle = value;
        }
    }

    [Serializable]
    public struct SteamAPICall_t
    {
        public static readonly SteamAPICall_t Invalid = new SteamAPICall_t(0x0UL);

        public ulong m_SteamAPICall;

        public SteamAPICall_t(ulong value)
        {
            m_SteamAPICall = value;
        }
    }

    /// <summary>
    /// ToString is not overridden here, unlike Steamworks.NET, so it gives the type name rather
    /// than the number.
    /// </summary>
    [Serializable]
    public struct AppId_t
    {
        public static readonly AppId_t Invalid = new AppId_t(0x0);

        public uint m_AppId;

        public AppId_t(uint value)
        {
            m_AppId = value;
        }

        public override bool Equals(object other)
        {
            return other is AppId_t && this == (AppId_t)other;
        }

        public override int GetHashCode()
        {
            return m_AppId.GetHashCode();
        }

        public static bool operator ==(AppId_t x, AppId_t y)
        {
            return x.m_AppId == y.m_AppId;
        }

        public static bool operator !=(AppId_t x, AppId_t y)
        {
            return !(x == y);
        }
    }
}
