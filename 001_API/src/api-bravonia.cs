/*
 * Declares sequential-layout structures for native interop: user records with a numeric ID and two
 * string-ID widths, plus shift and post tables, time zones, weekly pass times and an
 * extended-command header. Each Init allocates the inline arrays at their declared lengths and
 * writes any Size and Ver header fields. Where the field sizes are checked below, Size equals
 * their byte total.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

// Layout 184 byte
[StructLayout(LayoutKind.Sequential)]
    internal struct USER_INFO
    {
        /// <summary>
        /// Size 184 = four ints (16) + UserName 128 + PostId 4 + two shorts 4 + one byte + ShiftId
        /// 31.
        /// </summary>
        public int Size;
        public int Ver;
        public uint UserId;
        public int Reserved;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public byte[] UserName;
        public int PostId;
        public short YearAssigned;
        public short MonthAssigned;
        public byte StartWeekdayOfMonth;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 31)]
        public byte[] ShiftId;
        /// <summary>
        /// Reserved and StartWeekdayOfMonth are not touched, so they keep whatever the struct
        /// already held.
        /// </summary>
        public void Init()
        {
            this.Size = 184;
            this.Ver = 2;
            this.YearAssigned = 0;
            this.MonthAssigned = 0;
            this.UserId = 0;
            this.UserName = new byte[128];
            this.PostId = 0;
            this.ShiftId = new byte[31];
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct USER_INFO_STRING_ID
    {
        /// <summary>
        /// Same fields as USER_INFO but with a 16-byte UserId instead of a uint, so Size rises by
        /// 12 to 196.
        /// </summary>
        public int Size;
        public int Ver;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] UserId;
        public int Reserved;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public byte[] UserName;
        public int PostId;
        public short YearAssigned;
        public short MonthAssigned;
        public byte StartWeekdayOfMonth;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 31)]
        public byte[] ShiftId;
        public void Init()
        {
            this.Size = 196;
            this.Ver = 2;
            this.UserId = new byte[16];
            this.YearAssigned = 0;
            this.MonthAssigned = 0;
            this.UserName = new byte[128];
            this.PostId = 0;
            this.ShiftId = new byte[31];
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct USER_INFO_STRING_ID_13_1
    {
        /// <summary>
        /// A 32-byte UserId adds 16 more bytes, giving 196 + 16 = 212, and Init writes Ver 3
        /// instead of 2.
        /// </summary>
        public int Size;
        public int Ver;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] UserId;
        public int Reserved;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public byte[] UserName;
        public int PostId;
        public short YearAssigned;
        public short MonthAssigned;
        public byte StartWeekdayOfMonth;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 31)]
        public byte[] ShiftId;
        public void Init()
        {
            this.Size = 212;
            this.Ver = 3;
            this.UserId = new byte[32];
            this.YearAssigned = 0;
            this.MonthAssigned = 0;
            this.UserName = new byte[128];
            this.PostId = 0;
            this.ShiftId = new byte[31];
        }
    }

    /// <summary>
    /// Twelve single-byte fields, 12 bytes in all; POST_SHIFT_INFO embeds 24 of them inline, 288
    /// bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct SHIFT_TIME_SLOT
    {
        public byte AMStartH;
        public byte AMStartM;
        public byte AMEndH;
        public byte AMEndM;
        public byte PMStartH;
        public byte PMStartM;
        public byte PMEndH;
        public byte PMEndM;
        public byte OVStartH;
        public byte OVStartM;
        public byte OVEndH;
        public byte OVEndM;
        /// <summary>
        /// Only resets the fields, since a newly created struct already holds zeros; this matters
        /// when one is reused.
        /// </summary>
        public void Init()
        {
            this.AMStartH = 0;
            this.AMStartM = 0;
            this.AMEndH = 0;
            this.AMEndM = 0;
            this.PMStartH = 0;
            this.PMStartM = 0;
            this.PMEndH = 0;
            this.PMEndM = 0;
            this.OVStartH = 0;
            this.OVStartM = 0;
            this.OVEndH = 0;
            this.OVEndM = 0;
        }
    }

    /// <summary>
    /// PostName stays null until Init runs, including inside arrays of POST_NAME.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct POST_NAME
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public byte[] PostName;
        public void Init()
        {
            this.PostName = new byte[128];
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct POST_SHIFT_INFO
    {
        public int Size;
        public int Ver;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
        public SHIFT_TIME_SLOT[] ShiftTime;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public POST_NAME[] PostInfo;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public byte[] CompanyName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] Reserved;
        /// <summary>
        /// 2476 = Size and Ver 8 + 24×12 shift slots 288 + 16×128 post names 2048 + CompanyName 128
        /// + Reserved 4.
        /// </summary>
        public void Init()
        {
            this.Size = 2476;
            this.Ver = 2;
            this.ShiftTime = new SHIFT_TIME_SLOT[24];
            // The sixteen POST_NAME elements start with null PostName arrays; only their own Init
            // allocates them.
            this.PostInfo = new POST_NAME[16];
            this.CompanyName = new byte[128];
            this.Reserved = new byte[4];
        }
    }

    
    [StructLayout(LayoutKind.Sequential)]
    internal struct TIME_ZONE
    {
        public int Size;
        public int TimeZoneId;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public TIME_SLOT[] TimeSlots;
        public void Init()
        {
            // Allocates the six inline TIME_SLOT entries; TimeZoneId starts at 0.
            this.Size = 32;
            this.TimeZoneId = 0;
            this.TimeSlots = new TIME_SLOT[6];
        }
    }

    /// <summary>
    /// 16 = Size 4 + UserId 4 + seven WeekPassTime bytes + Reserved 1.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct USER_WEEK_PASS_TIME
    {
        public int Size;
        public uint UserId;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
        public byte[] WeekPassTime;
        public byte Reserved;
        public void Init()
        {
            this.Size = 16;
            this.UserId = 0;
            this.WeekPassTime = new byte[7];
        }
    }

    /// <summary>
    /// Same 16-byte shape as USER_WEEK_PASS_TIME, with a uint Type in place of UserId.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct WEEK_OPEN_DOOR_TIME
    {
        public int Size;
        public uint Type;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
        public byte[] WeekPassTime;
        public byte Reserved;
        public void Init()
        {
            this.Size = 16;
            this.Type = 0;
            this.WeekPassTime = new byte[7];
        }
    }

    /// <summary>
    /// A 64-byte header: a 56-byte command code followed by the caller's version and size ints.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct ExtCmdStructHeader
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 56)]
        public byte[] bytCmdCode;
        public int StructVer;
        public int StructSize;
        /// <summary>
        /// UTF-8 length counts bytes, not characters, so a non-ASCII code can be cut mid-character
        /// at the 55-byte limit.
        /// </summary>
        public void Init(string asCmdCode, int aStructVer, int aStructSize)
        {
            bytCmdCode = new byte[56];
            Array.Clear(bytCmdCode, 0, bytCmdCode.Length);
            byte[] lbytTmp = Encoding.GetEncoding("utf-8").GetBytes(asCmdCode);
            int liCnt = lbytTmp.Length;
            // A 60-byte code is cut to 55 bytes; a shorter code is copied whole and the rest of
            // the buffer stays zero.
            if (liCnt > bytCmdCode.Length - 1) liCnt = bytCmdCode.Length - 1;///保留尾部的\0
            Array.Copy(lbytTmp, bytCmdCode, liCnt);
            StructVer = aStructVer;
            StructSize = aStructSize;
        }
    }
