namespace MCore {
    using System.Runtime.InteropServices;

    /// <summary>
    /// 邮件属性
    /// </summary>
    public struct MailProp {
        /// <summary>
        /// ID
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MConstants.MSTRING_LENGTH)]
        public string MessageID;
        /// <summary>
        /// 头
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MConstants.MSTRING_LENGTH)]
        public string Header;
        /// <summary>
        /// 发件人姓名
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MConstants.MSTRING_LENGTH)]
        public string SenderName;
        /// <summary>
        /// 发件人地址
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MConstants.MSTRING_LENGTH)]
        public string SenderAddr;
        /// <summary>
        /// 收件人
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MConstants.MSTRING_LENGTH)]
        public string RecipientNames;
        /// <summary>
        /// 收件地址
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MConstants.MSTRING_LENGTH)]
        public string RecipientAddresses;
        /// <summary>
        /// 抄送
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MConstants.MSTRING_LENGTH)]
        public string CC;
        /// <summary>
        /// 抄送人
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MConstants.MSTRING_LENGTH)]
        public string CCNames;
        /// <summary>
        /// 抄送地址
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MConstants.MSTRING_LENGTH)]
        public string CCAddresses;
        /// <summary>
        /// 密件抄送
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MConstants.MSTRING_LENGTH)]
        public string BCC;
        /// <summary>
        /// 密件抄送人
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MConstants.MSTRING_LENGTH)]
        public string BCCNames;
        /// <summary>
        /// 密件抄送地址
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MConstants.MSTRING_LENGTH)]
        public string BCCAddresses;
        /// <summary>
        /// 主题
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MConstants.MSTRING_LENGTH)]
        public string Subject;
        /// <summary>
        /// 消息组
        /// </summary>
        [MarshalAs(UnmanagedType.I1)]
        public bool NewsGroup;
        /// <summary>
        /// 有无附件
        /// </summary>
        [MarshalAs(UnmanagedType.I1)]
        public bool HasAttach;
        /// <summary>
        /// 大小
        /// </summary>
        [MarshalAs(UnmanagedType.I8)]
        public long Size;
        /// <summary>
        /// 创建日期
        /// </summary>
        public System.Runtime.InteropServices.ComTypes.FILETIME CreateDate;
        /// <summary>
        /// 收件日期
        /// </summary>
        public System.Runtime.InteropServices.ComTypes.FILETIME RecvDate;
    }
}
